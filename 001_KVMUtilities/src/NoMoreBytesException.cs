/*
 * Exception type with the standard set of constructors, marked serializable.
 */
using System;
using System.Runtime.Serialization;

namespace KVM.Utilities
{
    /// <summary>
    /// Beschreibt Exception
    /// </summary>
    [Serializable]
    public class NoMoreBytesException : Exception
    {
        public NoMoreBytesException()
        {
        }

        public NoMoreBytesException(string message) : base(message)
        {
        }

        public NoMoreBytesException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data when it is deserialized.
        /// </summary>
        protected NoMoreBytesException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
