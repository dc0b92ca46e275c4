using System;

namespace Lornetec.Utilities.NetStandard.ExceptionHandling;

/// <summary>
/// A worker did not accept a request or did not answer it within the allowed time.
/// </summary>
public class WorkerTimeoutException : Exception
{
    public WorkerTimeoutException(string message)
        : base(message)
    {
    }
}
