using System;
using System.IO;

namespace Lornetec.Utilities.NetStandard.ExceptionHandling;

/// <summary>
/// A file system or pipe failure, raised in place of the many exception types the platform uses
/// for them (<see cref="UnauthorizedAccessException"/>, <see cref="DirectoryNotFoundException"/>,
/// Win32 errors, ...) so that callers can handle all of them with one catch.
/// </summary>
public class LornetecIoException : IOException
{
    public LornetecIoException(string message)
        : base(message)
    {
    }

    public LornetecIoException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>Wraps <paramref name="innerException"/>, keeping its message.</summary>
    public LornetecIoException(Exception innerException)
        : base(innerException.Message, innerException)
    {
    }
}
