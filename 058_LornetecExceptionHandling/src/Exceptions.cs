/*
 * Declares two exception types with message, inner-exception and serialization constructors, and
 * two EventArgs types. One EventArgs type carries an exception with an optional log level to event
 * subscribers; the other carries a LoggingDto.
 */
using System;

namespace Lornetec.ExceptionHandling;

[Serializable]
public class LornetecHandleManagementException : Exception
{
    public LornetecHandleManagementException(string message, Exception innerException) : base(message, innerException)
    { }

    public LornetecHandleManagementException(string message) : base(message)
    { }

    /// <summary>
    /// Runtime serialization rebuilds the exception through this constructor; there are no fields
    /// of its own to restore.
    /// </summary>
    protected LornetecHandleManagementException(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext) : base(serializationInfo, streamingContext)
    { }
}

[Serializable]
public class LornetecFileNotFoundException : Exception
{
    public LornetecFileNotFoundException(string message) : base(message)
    { }

    public LornetecFileNotFoundException(string message, Exception innerException) : base(message, innerException)
    { }

    protected LornetecFileNotFoundException(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext) : base(
        serializationInfo, streamingContext)
    { }
}

public class ExceptionRequestedEventArgs : EventArgs
{
    public Exception Exception { get; set; }
    /// <summary>
    /// Null means no level was chosen: RequestHandlingAccessViolation leaves it null, and
    /// ExceptionsProcessor.ProcessException treats null as Error.
    /// </summary>
    public LogLevel? LogLevel { get; set; }
}

public class LoggingRequestedEventArgs : EventArgs
{
    public LoggingRequestedEventArgs(LoggingDto loggingDto)
    {
        LoggingDto = loggingDto;
    }

    public LoggingDto LoggingDto { get; }
}
