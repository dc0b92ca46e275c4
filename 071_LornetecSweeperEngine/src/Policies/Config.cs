/*
 * Defines run settings plus a progress record; ReportProgress wraps current, total and message
 * into EngineProgress and reports it only when Progress is set.
 */
using System.Globalization;

namespace Lornetec.Sweeper.Engine.Policies;

public readonly record struct EngineProgress(int Current, int Total, string Message);

public record Config(
    IPolicy Policy,
    IPasswordResolver PasswordResolver,
    CultureInfo Culture,
    TimeZoneInfo TimeZone,
    IProgress<EngineProgress>? Progress = null
)
{
    public void ReportProgress(int current, int total, string? message = null)
    {
        Progress?.Report(new EngineProgress(current, total, message));
    }
}
