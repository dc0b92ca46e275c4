namespace Lornetec.ExceptionHandling;

/// <summary>
/// Error is first, so a default value of this enum is Error.
/// </summary>
public enum LogLevel
{
    Error,
    Info,
    Warning
}
