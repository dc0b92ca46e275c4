/*
 * Exception type for out-of-memory reports, which processors are told to treat as a warning, with
 * one shared instance ready for use.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.Monitoring
{
    [Serializable]
    public class LornetecOutOfMemoryException : Exception, ISentryExceptionInfo
    {
        /// <summary>
        /// Built in the static constructor with the fixed default message, so reading Instance
        /// allocates nothing.
        /// </summary>
        private static readonly LornetecOutOfMemoryException _instance;

        public static LornetecOutOfMemoryException Instance => _instance;
        
        private LornetecOutOfMemoryException() : base("Lornetec process is out of memory") { }

        public LornetecOutOfMemoryException(string message) : base(message) { }
        public LornetecOutOfMemoryException(string message, Exception innerException) : base(message, innerException) { }
        protected LornetecOutOfMemoryException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        
        public bool IsWarning => true;

        static LornetecOutOfMemoryException()
        {
            _instance = new LornetecOutOfMemoryException();
        }
    }
}
