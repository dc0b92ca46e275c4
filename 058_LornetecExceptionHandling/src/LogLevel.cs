namespace Lornetec.ExceptionHandling;

/// <summary>
/// Error is first, so a default value of this enum is Error.
/// </summary>
public enum LogLevel
{
    Error,
    Info,
    Warning,
    // levels the callers report with; the level only labels the report
    Major,
    Minor,
    Debug,
    Silent,
    NonLogging,
    UserWarning,
    ErrorUnhandled,
    Fatal,
    Critical
}
