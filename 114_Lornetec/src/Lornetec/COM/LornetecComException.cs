/*
 * Exception thrown by the COM wrappers for failing or unhandled HRESULTs.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.COM;

[Serializable]
public class LornetecComException : Exception {
    public LornetecComException(string message) : base(message) { }

    /// <summary>
    /// Serialization constructor used by the binary serializer.
    /// </summary>
    protected LornetecComException(SerializationInfo serializationInfo,
                                    StreamingContext  streamingContext) : base(serializationInfo,
        streamingContext) { }
}
