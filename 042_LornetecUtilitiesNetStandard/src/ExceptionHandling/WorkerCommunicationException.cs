using System;

namespace Lornetec.Utilities.NetStandard.ExceptionHandling;

/// <summary>
/// A request to a worker process failed: the worker could not be reached, answered with an error
/// or sent a response that could not be understood.
/// </summary>
public class WorkerCommunicationException : Exception
{
    public WorkerCommunicationException(string message)
        : base(message)
    {
    }

    public WorkerCommunicationException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
