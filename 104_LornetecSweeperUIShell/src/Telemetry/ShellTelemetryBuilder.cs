using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lornetec.Sweeper.UI.Shell.Telemetry
{
    /// <summary>
    /// Names and shapes the shell's telemetry events, so every handler sends the same event name
    /// with the same property and metric keys for the same act.
    /// </summary>
    internal static class ShellTelemetryBuilder
    {
        /// <summary>The name a frontend event without a title is sent under.</summary>
        internal const string UntitledFrontendEvent = "FrontendEvent";

        public static void TrackScanCompleted(IShellTelemetrySink sink, bool success, string? fileType, double durationMs, int issueCount) =>
            sink.Track(
                "ScanCompleted",
                new Dictionary<string, string> { ["Success"] = Flag(success), ["FileType"] = fileType ?? string.Empty },
                new Dictionary<string, double> { ["DurationMs"] = durationMs, ["IssueCount"] = issueCount });

        public static void TrackCleanCompleted(IShellTelemetrySink sink, bool success, string? fileType, double durationMs) =>
            sink.Track(
                "CleanCompleted",
                new Dictionary<string, string> { ["Success"] = Flag(success), ["FileType"] = fileType ?? string.Empty },
                new Dictionary<string, double> { ["DurationMs"] = durationMs });

        public static void TrackFilesSelected(IShellTelemetrySink sink, string source, int count) =>
            sink.Track(
                "FilesSelected",
                new Dictionary<string, string> { ["Source"] = source },
                new Dictionary<string, double> { ["FileCount"] = count });

        public static void TrackExportRequested(IShellTelemetrySink sink, string exporter) =>
            sink.Track("ExportRequested", new Dictionary<string, string> { ["Exporter"] = exporter });

        /// <summary>Files whose Purview protection was removed and that were written out unprotected.</summary>
        public static void TrackMipProtectionRemovedExport(IShellTelemetrySink sink, string exporter, int fileCount) =>
            sink.Track(
                "MipProtectionRemovedExport",
                new Dictionary<string, string> { ["Exporter"] = exporter },
                new Dictionary<string, double> { ["FileCount"] = fileCount });

        /// <summary>A protection removal reported by an Office add-in rather than by an export.</summary>
        public static void TrackMipProtectionRemovedAddIn(IShellTelemetrySink sink) =>
            sink.Track("MipProtectionRemovedAddIn");

        public static void TrackLicenseActivated(IShellTelemetrySink sink, bool success) =>
            sink.Track("LicenseActivated", new Dictionary<string, string> { ["Success"] = Flag(success) });

        public static void TrackLicenseDeactivated(IShellTelemetrySink sink, bool success) =>
            sink.Track("LicenseDeactivated", new Dictionary<string, string> { ["Success"] = Flag(success) });

        public static void TrackUpdateRestartRequested(IShellTelemetrySink sink) =>
            sink.Track("UpdateRestartRequested");

        /// <summary>
        /// Turns a frontend telemetry.track payload into a sink call: a missing or blank title gets
        /// <see cref="UntitledFrontendEvent"/>, entries with a blank key or a null value are dropped,
        /// and a missing or emptied dictionary becomes null.
        /// </summary>
        public static (string Title, IReadOnlyDictionary<string, string>? Properties, IReadOnlyDictionary<string, double>? Metrics) BuildFromPayload(
            string? title,
            IReadOnlyDictionary<string, string>? properties,
            IReadOnlyDictionary<string, double>? metrics)
        {
            string name = string.IsNullOrWhiteSpace(title) ? UntitledFrontendEvent : title.Trim();

            Dictionary<string, string>? props = properties?
                .Where(pair => !string.IsNullOrWhiteSpace(pair.Key) && pair.Value != null)
                .ToDictionary(pair => pair.Key, pair => pair.Value);

            // NaN and infinities are dropped too: they are not numbers a metric can carry.
            Dictionary<string, double>? values = metrics?
                .Where(pair => !string.IsNullOrWhiteSpace(pair.Key) && double.IsFinite(pair.Value))
                .ToDictionary(pair => pair.Key, pair => pair.Value);

            return (name,
                    props is { Count: > 0 } ? props : null,
                    values is { Count: > 0 } ? values : null);
        }

        private static string Flag(bool value) => value.ToString(CultureInfo.InvariantCulture);
    }
}
