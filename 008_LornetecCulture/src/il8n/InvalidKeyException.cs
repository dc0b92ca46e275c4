/*
 * Exception thrown by StringLocalizer when a qualified key is malformed or names an unknown
 * resource manager or entry.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.Culture.il8n;

/// <summary>
/// An invalid key into StringLocalizer was referenced.
/// </summary>
[Serializable]
public class InvalidKeyException : Exception
{
    public InvalidKeyException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Deserialization constructor for the Serializable contract.
    /// </summary>
    public InvalidKeyException(
        SerializationInfo serializationInfo,
        StreamingContext streamingContext)
        : base(serializationInfo, streamingContext)
    {
    }
}
