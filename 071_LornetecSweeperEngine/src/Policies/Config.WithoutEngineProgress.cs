/*
 * Bundles policy, password resolver, culture and time zone for a run; ReportProgress forwards
 * counts to the optional Progress sink, skipping it when null.
 */
using System.Globalization;

namespace Lornetec.Sweeper.Engine.Policies
{
    public record Config(IPolicy Policy,
        IPasswordResolver PasswordResolver,
        CultureInfo Culture,
        TimeZoneInfo TimeZone,
        IProgress<EngineProgress>? Progress = null)
    {
        public void ReportProgress(int current, int total, string? message = null)
        {
            Progress?.Report(new EngineProgress(current, total, message));
        }
    }

}
