/*
 * Declares the int sequence object that ResourceStrings walks while deriving its string key, plus
 * the Cleanup contract it calls once iteration ends.
 */
using System.Diagnostics;
using System.Threading;

internal static partial class GeneratedIterators
{
    internal sealed partial class SequenceIteratorA : SequenceBase<int>, ITypedIterator<int>, IIterationState, IIterator, ICleanable
    {
        private int currentValue;
        private int iteratorState;
        private int initialThreadId;
        public int state;
        public int seedValue;
        public int step;
        public int limit;
        public int index;
        public ITypedIterator<int> innerIterator;

        [DebuggerHidden]
        public SequenceIteratorA(int initialState)
        {
            // Records the starting state and the id of the creating thread; ResourceStrings passes
            // -2 and sets seedValue before asking for an iterator.
            this.iteratorState = initialState;
            this.initialThreadId = Thread.CurrentThread.ManagedThreadId;
        }
    }
}

internal interface ICleanable
{
    void Cleanup();
}
