/*
 * Exception for a failed MsiWrapper query, carrying a message and optionally the exception that
 * caused it; it is marked serializable.
 */
namespace SYRIVO.Setup.Helper.Msi
{
    using System;

    /// <summary>
    /// A query of <see cref="MsiWrapper"/> failed.
    /// </summary>
    [Serializable]
    public class MSIWrapperException : Exception
    {
        public MSIWrapperException(string message)
            : base(message)
        {
        }

        public MSIWrapperException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
