// The iterator types and protection flags that the generated hidden-string code (GeneratedIterators.cs,
// IntegrityChecker.cs, ResourceStrings.cs) is written against. The strings stay hidden: there is no
// resource for them here and no decoder.
using System;

internal abstract class SequenceBase<T>
{
    internal abstract ITypedIterator<T> GetIterator();
}

internal interface ITypedIterator<T> : ICleanable
{
    T GetCurrent();
}

internal interface IIterator
{
    bool MoveNext();
}

internal interface IIterationState
{
}

internal static partial class GeneratedIterators
{
    internal sealed partial class SequenceIteratorA
    {
        internal override ITypedIterator<int> GetIterator()
        {
            return this;
        }

        public int GetCurrent()
        {
            return this.currentValue;
        }

        /// <summary>
        /// The body of this generated sequence is not part of the sources.
        /// </summary>
        public bool MoveNext()
        {
            throw new NotSupportedException("The sequence of the hidden-string key is not part of the sources.");
        }

        public void Cleanup()
        {
        }
    }
}

internal static partial class ResourceStrings
{
    [Flags]
    internal enum ProtectionFlags
    {
        None = 0,
        RuntimeCaller = 1,
        NoCaller = 2,
        ForeignCaller = 4,
        TrustedCaller = 8,
    }
}
