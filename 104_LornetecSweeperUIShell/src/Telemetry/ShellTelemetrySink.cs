using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.Settings;
using Lornetec.Sweeper.UI.Shell.Settings;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Telemetry
{
    /// <summary>
    /// Records usage events in the shell's telemetry log while the person (or policy) allows
    /// statistics; with SendStatistics off every event is dropped.
    /// </summary>
    internal sealed class ShellTelemetrySink : IShellTelemetrySink
    {
        private static readonly ILog Log = LogManager.GetLogger("Lornetec.Sweeper.UI.Shell.Telemetry");

        private readonly BooleanSetting sendStatistics;

        public ShellTelemetrySink() : this(ReportingSettings.SendStatistics)
        {
        }

        internal ShellTelemetrySink(BooleanSetting sendStatistics)
        {
            this.sendStatistics = sendStatistics;
        }

        /// <summary>The switch is read on every event, so turning statistics off takes effect at once.</summary>
        public void Track(string eventName, IReadOnlyDictionary<string, string> properties = null, IReadOnlyDictionary<string, double> metrics = null)
        {
            if (!sendStatistics.Value)
            {
                return;
            }

            Log.Info(Format(eventName, properties, metrics));
        }

        /// <summary>For example <c>ScanCompleted FileType=docx Success=True DurationMs=12.5</c>; keys sorted, so one event always reads the same.</summary>
        internal static string Format(string eventName, IReadOnlyDictionary<string, string> properties, IReadOnlyDictionary<string, double> metrics)
        {
            IEnumerable<string> parts = new[] { eventName }
                .Concat((properties ?? new Dictionary<string, string>())
                    .OrderBy(pair => pair.Key, System.StringComparer.Ordinal)
                    .Select(pair => pair.Key + "=" + pair.Value))
                .Concat((metrics ?? new Dictionary<string, double>())
                    .OrderBy(pair => pair.Key, System.StringComparer.Ordinal)
                    .Select(pair => pair.Key + "=" + pair.Value.ToString(CultureInfo.InvariantCulture)));
            return string.Join(" ", parts);
        }
    }
}
