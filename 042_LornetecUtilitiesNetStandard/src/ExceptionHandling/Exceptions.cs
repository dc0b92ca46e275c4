using System.Diagnostics.CodeAnalysis;

namespace Lornetec.Utilities.NetStandard.ExceptionHandling;

/// <summary>Last-resort handling for failures the process cannot continue after.</summary>
public static class Exceptions
{
    /// <summary>Writes the exception to standard error and ends the process with exit code 1.</summary>
    [DoesNotReturn]
    public static void LogAndExit(Exception exception)
    {
        Console.Error.WriteLine($"Fatal: {exception}");
        Environment.Exit(1);
        throw exception;
    }
}
