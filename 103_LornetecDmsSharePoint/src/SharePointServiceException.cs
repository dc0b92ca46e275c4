/*
 * Defines the service's base exception, which carries a message and an optional inner cause, and a
 * subclass for cancelled authentication. Both can be serialised through their protected
 * constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.Dms.SharePoint;

// Service-level exceptions.

[Serializable]
public class SharePointServiceException : Exception
{
    public SharePointServiceException(string message, Exception? cause = null) : base(message, cause)
    {
    }

    /// <summary>
    /// Restores the message and cause during runtime deserialisation. The subclass chains to this
    /// constructor for the same purpose.
    /// </summary>
    protected SharePointServiceException(SerializationInfo serializationInfo, StreamingContext streamingContext)
        : base(serializationInfo, streamingContext)
    {
    }
}

/// <summary>
/// Derives from the base exception, so a handler must catch it before SharePointServiceException,
/// or the base handler takes it first.
/// </summary>
[Serializable]
public class SharePointAuthCancelledException : SharePointServiceException
{
    public SharePointAuthCancelledException(string message, Exception? cause = null) : base(message, cause)
    {
    }

    protected SharePointAuthCancelledException(SerializationInfo serializationInfo, StreamingContext streamingContext)
        : base(serializationInfo, streamingContext)
    {
    }
}
