/*
 * Writes trace events through one TraceSource and tags each event with an integer operation id
 * taken from the outermost logical operation on Trace.CorrelationManager. TraceStart and TraceStop
 * bracket nested operations. They push and pop the logical-operation stack, emit transfer events
 * between activities, and keep activity ids per type and per outermost operation so that ids can
 * be reused. The map is emptied for an outermost operation once its stack unwinds, so each
 * TraceStart needs a matching TraceStop with the same type argument.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using SYRIVO.Helper.Common;

namespace SYRIVO.Helper.Diagnostics
{
    public static class LoggingManager
    {
        /// <summary>
        /// Its switch level and listeners come from the trace configuration section for this source
        /// name.
        /// </summary>
        private static readonly TraceSource _logger = new TraceSource("LoggingManagerSource");
        /// <summary>
        /// Holds one map per TClass type argument. Each map goes from the outermost operation's
        /// activity id to a stack of activity ids that are freed by TraceStop and reused by the
        /// next TraceStart.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, ConcurrentDictionary<Guid, ConcurrentStack<Guid>>> _activityStackMapDictionary =
            new ConcurrentDictionary<Type, ConcurrentDictionary<Guid, ConcurrentStack<Guid>>>();

        #region Interface

        /// <summary>
        /// Because of the Conditional attribute, calls to the public methods are removed from
        /// callers built without the TRACE symbol; each call that remains flushes the source after
        /// writing.
        /// </summary>
        [Conditional("TRACE")]
        public static void TraceCritical(string message)
        {
            TraceEvent(message, TraceEventType.Critical);
            _logger.Flush();
        }

        /// <summary>
        /// The delegate overloads call messageFunc only after the switch accepts the level, so an
        /// expensive message is built only when it will be written.
        /// </summary>
        [Conditional("TRACE")]
        public static void TraceCritical(Func<string> messageFunc)
        {
            TraceEvent(messageFunc, TraceEventType.Critical);
            _logger.Flush();
        }

        [Conditional("TRACE")]
        public static void TraceError(string message)
        {
            TraceEvent(message, TraceEventType.Error);
            _logger.Flush();
        }

        [Conditional("TRACE")]
        public static void TraceError(Func<string> messageFunc)
        {
            TraceEvent(messageFunc, TraceEventType.Error);
            _logger.Flush();
        }
        
        [Conditional("TRACE")]
        public static void TraceInformation(string message)
        {
            TraceEvent(message, TraceEventType.Information);
            _logger.Flush();
        }

        [Conditional("TRACE")]
        public static void TraceInformation(Func<string> messageFunc)
        {
            TraceEvent(messageFunc, TraceEventType.Information);
            _logger.Flush();
        }

        [Conditional("TRACE")]
        public static void TraceWarning(string message)
        {
            TraceEvent(message, TraceEventType.Warning);
            _logger.Flush();
        }

        [Conditional("TRACE")]
        public static void TraceWarning(Func<string> messageFunc)
        {
            TraceEvent(messageFunc, TraceEventType.Warning);
            _logger.Flush();
        }

        [Conditional("TRACE")]
        public static void TraceVerbose(string message)
        {
            TraceEvent(message, TraceEventType.Verbose);
            _logger.Flush();
        }

        [Conditional("TRACE")]
        public static void TraceVerbose(Func<string> messageFunc)
        {
            TraceEvent(messageFunc, TraceEventType.Verbose);
            _logger.Flush();
        }

        [Conditional("TRACE")]
        public static void TraceSuspend()
        {
            // Suspend and Resume events carry only the operation id and no message.
            TraceEvent(TraceEventType.Suspend);
            _logger.Flush();
        }

        [Conditional("TRACE")]
        public static void TraceResume()
        {
            TraceEvent(TraceEventType.Resume);
            _logger.Flush();
        }

        [Conditional("TRACE")]
        public static void TraceStart<TClass>(string message)
        {
            if (!_logger.Switch.ShouldTrace(TraceEventType.Start))
                return;

            // LogicalOperationStack enumerates from the top, so LastOrDefault yields the bottom
            // entry, the outermost operation, or Guid.Empty when nothing is running.
            var masterActivityId = Trace.CorrelationManager.LogicalOperationStack.Cast<Guid>().LastOrDefault();
            int operationId;
            ConcurrentStack<Guid> activityIds;
            var activityStackMap = GetActivityStackMap<TClass>();
            if (masterActivityId == Guid.Empty)
            {
                // With no enclosing operation, this call becomes the outermost one; its message is
                // wrapped as "### message; Id: n ###".
                masterActivityId = Guid.NewGuid();

                operationId = GetOperationId(masterActivityId);
                message = "### {0}; Id: {1} ###".FormatString(message, operationId);

                // The stack is seeded with the outermost operation's own id, so the TryPop below
                // makes that id the first local activity.
                activityIds = new ConcurrentStack<Guid>(new []{masterActivityId});
                activityStackMap[masterActivityId] = activityIds;
            }
            else
            {
                operationId = GetOperationId(masterActivityId);
                // For a nested start, this gets or adds the stack for this outermost operation
                // under TClass; it is empty unless a previous TraceStop pushed a freed id.
                activityIds = activityStackMap.AddOrUpdate(masterActivityId,
                    key_ => new ConcurrentStack<Guid>(),
                    (key_, element_) => element_);
            }

            Guid localActivityId;
            if (!activityIds.TryPop(out localActivityId))
                localActivityId = Guid.NewGuid();
    
            // A transfer is written only when an enclosing operation exists, recording the move
            // from it to the new activity.
            if (Trace.CorrelationManager.LogicalOperationStack.Count > 0)
                _logger.TraceTransfer(operationId, string.Empty, localActivityId);

            Trace.CorrelationManager.ActivityId = localActivityId;
            Trace.CorrelationManager.StartLogicalOperation(localActivityId);
            _logger.TraceEvent(TraceEventType.Start, operationId, message);
            _logger.Flush();
        }

        [Conditional("TRACE")]
        public static void TraceStop<TClass>(string message)
        {
            if (!_logger.Switch.ShouldTrace(TraceEventType.Stop))
                return;

            var masterActivityId = Trace.CorrelationManager.LogicalOperationStack.Cast<Guid>().LastOrDefault();
            // The id is read before FinishAction pops the stack, so the Stop event carries the
            // same id as its Start.
            var id = GetOperationId(masterActivityId);
            _logger.TraceEvent(TraceEventType.Stop, id, message);
            FinishAction<TClass>(masterActivityId, id);
            _logger.Flush();
        }
        
        [Conditional("TRACE")]
        public static void TraceStop<TClass>(Exception exception)
        {
            if (!_logger.Switch.ShouldTrace(TraceEventType.Stop))
                return;
            var masterActivityId = Trace.CorrelationManager.LogicalOperationStack.Cast<Guid>().LastOrDefault();
            var id = GetOperationId(masterActivityId);
            // The exception is written as an Error event in place of the Stop event, then the
            // operation is unwound in the same way.
            TraceException(exception, id);
            FinishAction<TClass>(masterActivityId, id);
            _logger.Flush();
        }

        [Conditional("TRACE")]
        public static void TraceException(Exception exception)
        {
            if (!_logger.Switch.ShouldTrace(TraceEventType.Error))
                return;
            // The null check comes after the switch test, so a null exception is ignored when
            // Error events are filtered out.
            if (exception == null)
                throw new ArgumentNullException("exception");
            TraceException(exception, GetOperationId());
            _logger.Flush();
        }

        #endregion Interface

        #region Helper

        private static void TraceException(Exception exception, int id)
        {
            _logger.TraceEvent(TraceEventType.Error, id, exception.GetExceptionDetails());
        }

        /// <summary>
        /// Nothing is popped if no operation is running or if this TClass's map lacks the outermost
        /// id, for example when TraceStart used a different type argument.
        /// </summary>
        private static void FinishAction<TClass>(Guid masterActivityId, int id)
        {
            ConcurrentDictionary<Guid, ConcurrentStack<Guid>> activityStackMap = 
                GetActivityStackMap<TClass>();
            ConcurrentStack<Guid> activityIds;
            if (masterActivityId == Guid.Empty ||
                !activityStackMap.TryGetValue(masterActivityId, out activityIds))
                return;
            Trace.CorrelationManager.StopLogicalOperation();
            // After the pop, FirstOrDefault is the new top, the parent activity, which becomes the
            // current ActivityId and the target of the transfer.
            var activityId = Trace.CorrelationManager.LogicalOperationStack.Cast<Guid>().FirstOrDefault();
            if (activityId!=Guid.Empty)
                _logger.TraceTransfer(id, string.Empty, activityId);
            Guid oldActivityId = Trace.CorrelationManager.ActivityId;
            Trace.CorrelationManager.ActivityId = activityId;
            // An empty stack means the outermost operation has ended, so its id is removed from
            // every type's map and no id is kept for reuse.
            if (Trace.CorrelationManager.LogicalOperationStack.Count == 0)
            {
                foreach (var dictionary_ in _activityStackMapDictionary.Values.ToList())
                    dictionary_.TryRemove(masterActivityId, out activityIds);
                activityIds = null;
            }
            else
                activityIds.Push(oldActivityId);
        }

        private static void TraceEvent(TraceEventType traceEventType)
        {
            if (_logger.Switch.ShouldTrace(traceEventType))
                _logger.TraceEvent(traceEventType, GetOperationId());
        }

        private static void TraceEvent(string message, TraceEventType traceEventType)
        {
            if (_logger.Switch.ShouldTrace(traceEventType))
                _logger.TraceEvent(traceEventType, GetOperationId(), message);
        }

        private static void TraceEvent(Func<string> messageFunc, TraceEventType traceEventType)
        {
            if (_logger.Switch.ShouldTrace(traceEventType))
                _logger.TraceEvent(traceEventType, GetOperationId(), messageFunc());
        }

        /// <summary>
        /// Passing Guid.Empty explicitly is not null, so it skips the stack lookup and yields 0.
        /// Any other id yields the absolute value of its hash code, so all events under one
        /// outermost operation share the same number.
        /// </summary>
        private static int GetOperationId(Guid? masterActivityId = null)
        {
            masterActivityId = masterActivityId??
                Trace.CorrelationManager.LogicalOperationStack.Cast<Guid>().LastOrDefault();
            return masterActivityId.Value != Guid.Empty ? 
                Math.Abs(masterActivityId.Value.GetHashCode()) : 0;
        }

        private static ConcurrentDictionary<Guid, ConcurrentStack<Guid>> GetActivityStackMap<TClass>()
        {
            // With an updater that returns the existing value, AddOrUpdate works as a get-or-add
            // for the per-type map.
            return _activityStackMapDictionary.AddOrUpdate(typeof(TClass),
                    key_ => new ConcurrentDictionary<Guid, ConcurrentStack<Guid>>(),
                    (key_, value_) => value_);
        }

        #endregion Helper
    }
}
