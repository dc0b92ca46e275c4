/*
 * Turns app telemetry (startup steps, window changes, launcher and comparison actions, exports,
 * logins, settings, file metadata) into LoggingDto objects. Each is built from an event name, a
 * dictionary of string properties and, for timings and sizes, a dictionary of numeric metrics.
 * Most event names come from StatisticsEventName or FeatureClickedType via ToString(); a few are
 * string literals or the caller's window name. The builders keep no state and need no call order.
 * Several delegate to BuildForStartArgs or a BuildForFeature overload so related events share one
 * key layout, and private helpers bucket or scale numbers before they become metrics.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.Settings;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.ExceptionHandling
{
    // ReSharper disable UnusedMember.Global
    /// <summary>
    /// Creates <see cref="LoggingDto"/> instances of different types to simplify caller code.
    /// </summary>
    public static class LoggingDtoBuilder
    {
        public const string EmptyParam = "(empty)";
        /// <summary>
        /// Key for the success flag shared by many builders, so every event reports success under
        /// one spelling; most builders fill it with bool.ToString(), which yields "True" or
        /// "False".
        /// </summary>
        public const string EventSuccess = "Event.Success";
        /// <summary>
        /// Builds a log for a single startup step.
        /// </summary>
        public static LoggingDto BuildForStartupStep(string stepName, bool stepSuccess, double stepDurationMs, string stepErrorType)
        {
            // Collection-initializer entries go through Dictionary.Add, so a repeated key would
            // throw; here the success flag is written as lowercase "true"/"false", not the
            // "True"/"False" that bool.ToString() gives in other builders.
            var properties = new Dictionary<string, string>
            {
                {"StartupStepName", stepName},
                { EventSuccess, stepSuccess ? "true" : "false" }
            };
            // Only log error type if step failed
            if (!stepSuccess && !string.IsNullOrEmpty(stepErrorType))
            {
                // Indexer assignment rather than Add, so it cannot collide with an existing key; a
                // failed step whose error type is null or empty gets no ErrorType entry at all.
                properties["ErrorType"] = stepErrorType;
            }
            // The duration is passed through unchanged as a metric; no unit conversion happens
            // here.
            var dimensions = new Dictionary<string, double>
            {
                { "Event.ExecutionTime", stepDurationMs }
            };
            // Uses the literal event name "StartupStep" rather than a StatisticsEventName member.
            return new LoggingDto("StartupStep", properties, dimensions);
        }

        /// <summary>
        /// Builds a log for a migration failure
        /// </summary>
        public static LoggingDto BuildForMigrationFailure(string migrationName, Exception ex)
        {
            // ex.GetType() is called without a null check, so a null exception throws
            // NullReferenceException. Only the runtime type's short name is kept (for example
            // "InvalidOperationException"), and a null Message is stored as an empty string.
            var properties = new Dictionary<string, string>
            {
                {"MigrationName", migrationName},
                {"ErrorType", ex.GetType().Name},
                {"ErrorMessage", ex.Message ?? string.Empty}
            };
            return new LoggingDto("MigrationFailure", properties);
        }

        /// <summary>
        /// Records a window state transition; before, after and source are stored verbatim, so null
        /// arguments become null dictionary values rather than being replaced.
        /// </summary>
        public static LoggingDto BuildForWindowStateChanged(string windowName, string before, string after, string source)
        {
            var properties = new Dictionary<string, string>
            {
                { "Event.Window", windowName },
                { "Event.StateBefore", before },
                { "Event.StateAfter", after },
                { "Event.Source", source }
            };
            return new LoggingDto("Window.StateChanged", properties);
        }

        /// <summary>
        /// Start of a resize: the edge goes into properties and the size before the resize into
        /// metrics; BuildForWindowResizeEnd reports the size afterwards under the different keys
        /// Event.Width and Event.Height.
        /// </summary>
        public static LoggingDto BuildForWindowResizeStart(string windowName, string resizeEdge, double w, double h)
        {
            var properties = new Dictionary<string, string>
            {
                { "Event.Window", windowName },
                { "Event.ResizeEdge", resizeEdge}
            };
            var dimensions = new Dictionary<string, double>
            {
                { "Event.WidthBefore", w },
                { "Event.HeightBefore", h }
            };
            return new LoggingDto("Window.Resize.Start", properties, dimensions);
        }

        /// <summary>
        /// Closing counterpart of BuildForWindowResizeStart. The two flags pass through
        /// bool.ToString(), so they appear as "True" or "False"; final width, height and duration
        /// go in as metrics.
        /// </summary>
        public static LoggingDto BuildForWindowResizeEnd(
            string windowName, double wAfter, double hAfter, double durationMs,
            bool hitMin, bool spansMonitors, string snapState)
        {
            var properties = new Dictionary<string, string>
            {
                { "Event.Window", windowName },
                { "Event.HitMinConstraint", hitMin.ToString() },
                { "Event.SpansMonitors", spansMonitors.ToString() },
                { "Event.SnapStateAfter", snapState }
            };
            var dimensions = new Dictionary<string, double>
            {
                { "Event.Width", wAfter },
                { "Event.Height", hAfter },
                { "Event.ResizeDurationMs", durationMs }
            };
            return new LoggingDto("Window.Resize.End", properties, dimensions);
        }

        /// <summary>
        /// Logs the window's first display with its size; RestoredFromLast is the "True"/"False"
        /// text from bool.ToString().
        /// </summary>
        public static LoggingDto BuildForWindowShownInitial(string windowName, double w, double h, bool restoredFromLast)
        {
            var properties = new Dictionary<string, string>
            {
                { "Event.Window", windowName },
                { "Event.RestoredFromLast", restoredFromLast.ToString() }
            };
            var dimensions = new Dictionary<string, double>
            {
                { "Event.Width", w },
                { "Event.Height", h }
            };
            return new LoggingDto("Window.Shown.Initial", properties, dimensions);
        }

        /// <summary>
        /// Width and height use the same Event.Width/Event.Height keys as the resize-end and
        /// initial-show events, so those metrics line up across the three event types; the delay
        /// since showing is stored as given.
        /// </summary>
        public static LoggingDto BuildForWindowFirstResize(string windowName, double timeSinceShowMs, double wAfter, double hAfter)
        {
            var properties = new Dictionary<string, string>
            {
                { "Event.Window", windowName }
            };
            var dimensions = new Dictionary<string, double>
            {
                { "Event.TimeSinceShowMs", timeSinceShowMs },
                { "Event.Width", wAfter },
                { "Event.Height", hAfter }
            };
            return new LoggingDto("Window.FirstResize", properties, dimensions);
        }

        /// <summary>
        /// The position after a move is recorded as Left/Top metrics next to the snap state text.
        /// </summary>
        public static LoggingDto BuildForWindowMoveEnd(string windowName, double left, double top, string snapState)
        {
            var properties = new Dictionary<string, string>
            {
                { "Event.Window", windowName },
                { "Event.SnapStateAfter", snapState }
            };
            var dimensions = new Dictionary<string, double>
            {
                { "Event.Left", left },
                { "Event.Top", top}
            };
            return new LoggingDto("Window.Move.End", properties, dimensions);
        }

        /// <summary>
        /// Monitor count and indices are stored as strings formatted with InvariantCulture, so they
        /// never pick up culture-specific digits or grouping; pixel sizes, DPI scales and scaling
        /// percent go to metrics instead.
        /// </summary>
        public static LoggingDto BuildForWindowEnvironment(
            string windowName, int monitorCount, int primaryIndex, int currentIndex,
            int workAreaW, int workAreaH, int screenW, int screenH,
            double dpiX, double dpiY, int scalingPercent)
        {
            var properties = new Dictionary<string, string>
            {
                { "Event.Window", windowName },
                { "Event.Monitor.Count", monitorCount.ToString(CultureInfo.InvariantCulture) },
                { "Event.Monitor.PrimaryIndex", primaryIndex.ToString(CultureInfo.InvariantCulture) },
                { "Event.Monitor.Index", currentIndex.ToString(CultureInfo.InvariantCulture) }
            };
            // The int arguments widen implicitly to double here, so for instance a scalingPercent
            // of 150 becomes the metric 150.0.
            var dimensions = new Dictionary<string, double>
            {
                { "Event.Monitor.WorkAreaW", workAreaW },
                { "Event.Monitor.WorkAreaH", workAreaH },
                { "Event.Monitor.ScreenW", screenW },
                { "Event.Monitor.ScreenH", screenH },
                { "Event.Dpi.ScaleX", dpiX },
                { "Event.Dpi.ScaleY", dpiY },
                { "Event.Dpi.ScalingPercent", scalingPercent }
            };
            return new LoggingDto("Window.Environment", properties, dimensions);
        }

        /// <summary>
        /// Activation event: execution time is stored unchanged and success uses the shared key
        /// with bool.ToString() text.
        /// </summary>
        public static LoggingDto BuildForActivation(double executionTime, bool success)
        {
            var properties = new Dictionary<string, string>
            {
                {EventSuccess, success.ToString()}
            };
            var dimensions = new Dictionary<string, double>
            {
                { "Event.ExecutionTime", executionTime }
            };
            return new LoggingDto(StatisticsEventName.Activation.ToString(), properties, dimensions);
        }

        /// <summary>
        /// Build for Compare View showing
        /// </summary>
        /// <param name="windowName">Name of Window</param>
        public static LoggingDto BuildForViewShown(
            string windowName,
            ComparisonId comparisonId,
            CompareSelectorSessionId compareSelectorSessionId) =>
            new(windowName,
                new Dictionary<string, string>
                {
                    { "Identifier", comparisonId.Value },
                    {"Event.CompareSelectorSession", compareSelectorSessionId.Value}
                });

        /// <summary>
        /// Logs the launch of a comparison with both file types and the chosen output.
        /// compareSelectorSessionId is dereferenced without a null check, unlike in
        /// BuildForNewSelectorSession, so null throws NullReferenceException.
        /// </summary>
        public static LoggingDto BuildForLaunchComparisonClick(
            string leftSideExtension,
            string rightSideExtension,
            string comparisonOutput,
            CompareSelectorSessionId compareSelectorSessionId,
            string layout = null)
        {
            var properties = new Dictionary<string, string>
            {
                { "Event.LeftFileType", leftSideExtension },
                { "Event.RightFileType", rightSideExtension },
                { "Event.Output", comparisonOutput },
                { "Event.CompareSelectorSession", compareSelectorSessionId.Value }
            };
            // Only a non-empty layout is logged; null and "" both leave Event.Layout out of the
            // event.
            if(!string.IsNullOrEmpty(layout))
                properties["Event.Layout"] = layout;

            return new LoggingDto(
                analyticName: StatisticsEventName.LaunchComparisonClicked.ToString(),
                properties: properties);
        }

        /// <summary>
        /// Logged under the generic FeatureClicked event name and told apart by Event.Type; unlike
        /// BuildForLaunchComparisonClick, Event.Layout is always present here, even when layout is
        /// null or empty.
        /// </summary>
        public static LoggingDto BuildForCombinedDeparturesTableExport(string format, string layout, bool success, ComparisonId comparisonId, CompareSelectorSessionId compareSelectorSessionId)
        {
            var properties = new Dictionary<string, string>
            {
                { EventSuccess, success.ToString() },
                { "Event.Type", FeatureClickedType.CombinedDeparturesTableExport.ToString() },
                { "Event.Format", format },
                { "Event.Layout", layout },
                { "Identifier", comparisonId.Value },
                { "Event.CompareSelectorSession", compareSelectorSessionId.Value }
            };
            return new LoggingDto(StatisticsEventName.FeatureClicked.ToString(), properties);
        }

        /// <summary>
        /// Divides by 1024 and rounds to two decimals, e.g. 1536 gives 1.5 and 1000 gives
        /// 0.9765625, then 0.98; Math.Round without a mode rounds exact midpoints to the even
        /// neighbour.
        /// </summary>
        private static double NormaliseFileSizeKb(double fileSize) => Math.Round(fileSize / 1024.0, 2);

        /// <summary>
        /// bulkCompare picks FileSelectionMode.Bulk or Standard for Event.Mode; the selection
        /// method is recorded as its ToString() text.
        /// </summary>
        public static LoggingDto BuildForLauncherFileSelected(string fileExtension, FileSelectionSource method, CompareSelectorSessionId compareSelectorSessionId, string source, bool bulkCompare = false)
        {
            var properties = new Dictionary<string, string>
            {
                { "Event.FileType", fileExtension },
                { "Event.FileSelectionMethod", method.ToString() },
                { "Event.CompareSelectorSession", compareSelectorSessionId.Value },
                { "Event.Source", source},
                {"Event.Mode", bulkCompare ? FileSelectionMode.Bulk.ToString() : FileSelectionMode.Standard.ToString() }
            };
            // An empty metrics dictionary is passed explicitly, so the event carries a metrics
            // collection with no entries.
            var dimensions = new Dictionary<string, double>();
            return new LoggingDto(
                analyticName: StatisticsEventName.LauncherFileSelected.ToString(),
                properties: properties,
                metrics: dimensions);
        }
        /// <summary>
        /// Shares its key layout with BuildForPrintSide; only the Event.Type value differs.
        /// </summary>
        public static LoggingDto BuildForSaveSide(string side, bool success, ComparisonId comparisonId, CompareSelectorSessionId compareSelectorSessionId)
        {
            var properties = new Dictionary<string, string>
            {
                {"Event.Side", side},
                { EventSuccess, success.ToString() },
                { "Event.Type", FeatureClickedType.SaveSide.ToString() },
                { "Identifier", comparisonId.Value },
                { "Event.CompareSelectorSession", compareSelectorSessionId.Value }
            };
            return new LoggingDto(StatisticsEventName.FeatureClicked.ToString(), properties);
        }

        /// <summary>
        /// Same as BuildForSaveSide except that Event.Type is FeatureClickedType.PrintSide.
        /// </summary>
        public static LoggingDto BuildForPrintSide(string side, bool success, ComparisonId comparisonId, CompareSelectorSessionId compareSelectorSessionId)
        {
            var properties = new Dictionary<string, string>
            {
                {"Event.Side", side},
                { EventSuccess, success.ToString() },
                { "Event.Type", FeatureClickedType.PrintSide.ToString() },
                { "Identifier", comparisonId.Value },
                { "Event.CompareSelectorSession", compareSelectorSessionId.Value }
            };
            return new LoggingDto(StatisticsEventName.FeatureClicked.ToString(), properties);
        }

        /// <summary>
        /// The only builder here that tolerates a null session id: ?. with ?? stores the literal
        /// text "NULL", so a missing session is still logged instead of throwing.
        /// </summary>
        public static LoggingDto BuildForNewSelectorSession(string source, CompareSelectorSessionId compareSelectorSessionId) =>
            new(StatisticsEventName.NewCompareSelectorSession.ToString(),
                new Dictionary<string, string>
                {
                    { "Event.Source", source },
                    { "Event.CompareSelectorSession", compareSelectorSessionId?.Value ?? "NULL" }
                });

        /// <summary>
        /// Thin wrapper that fixes the feature type to ExportToPdf and leaves the whole key layout
        /// to BuildForFeature.
        /// </summary>
        public static LoggingDto BuildForExportToPdfClick(
            bool success, ComparisonId comparisonId, CompareSelectorSessionId compareSelectorSessionId) =>
            BuildForFeature(success, FeatureClickedType.ExportToPdf, comparisonId, compareSelectorSessionId);

        /// <summary>
        /// Same as BuildForExportToPdfClick but with FeatureClickedType.ExportToTrackChanges.
        /// </summary>
        public static LoggingDto BuildForExportToTrackChanges(
            bool success, ComparisonId comparisonId, CompareSelectorSessionId compareSelectorSessionId) =>
            BuildForFeature(
                success, FeatureClickedType.ExportToTrackChanges, comparisonId, compareSelectorSessionId);

        /// <summary>
        /// Full FeatureClicked builder used by the export wrappers: success flag, feature type,
        /// comparison id and session id. Both ids are dereferenced, so neither may be null.
        /// </summary>
        public static LoggingDto BuildForFeature(
            bool success, FeatureClickedType type, ComparisonId comparisonId, CompareSelectorSessionId compareSelectorSessionId) =>
            new(StatisticsEventName.FeatureClicked.ToString(),
                new Dictionary<string, string>
                {
                    { EventSuccess, success.ToString() },
                    { "Event.Type", type.ToString() },
                    { "Identifier", comparisonId.Value },
                    { "Event.CompareSelectorSession", compareSelectorSessionId.Value }
                });

        /// <summary>
        /// Minimal overload for features logged without context: only Event.Type, with no success
        /// flag, source or ids.
        /// </summary>
        public static LoggingDto BuildForFeature(FeatureClickedType type) =>
          new(StatisticsEventName.FeatureClicked.ToString(),
              new Dictionary<string, string>
              {
                    { "Event.Type", type.ToString() },
              });

        /// <summary>
        /// Settings-opened event carrying only the caller-supplied source.
        /// </summary>
        public static LoggingDto BuildForSettingOpen(string source) =>
            new(StatisticsEventName.SettingsOpened.ToString(),
                new Dictionary<string, string>
                {
                    {"Event.Source",source}
                });

        /// <summary>
        /// No properties at all; the event name alone carries the information, and an empty
        /// dictionary is passed rather than null.
        /// </summary>
        public static LoggingDto BuildForOcrNeeded() =>
            new(StatisticsEventName.OcrNeeded.ToString(),
                new Dictionary<string, string>());

        /// <summary>
        /// Side panel switches are logged as FeatureClicked with the before and after panel names
        /// and no success flag.
        /// </summary>
        public static LoggingDto BuildForOpenedSidePanelChanged(
            string before,
            string after,
            ComparisonId comparisonId,
            CompareSelectorSessionId compareSelectorSessionId) =>
            new(StatisticsEventName.FeatureClicked.ToString(),
                new Dictionary<string, string>
                {
                    { "Event.StateBefore", before },
                    { "Event.StateAfter", after },
                    { "Event.Type", FeatureClickedType.OpenedSidePanelSwitch.ToString() },
                    { "Identifier", comparisonId.Value },
                    { "Event.CompareSelectorSession", compareSelectorSessionId.Value }
                });

        /// <summary>
        /// The toggle states pass through bool.ToString(), e.g. turning sync scroll on gives
        /// StateBefore "False" and StateAfter "True".
        /// </summary>
        public static LoggingDto BuildForSyncScrollToggle(
            bool before,
            bool after,
            ComparisonId comparisonId,
            CompareSelectorSessionId compareSelectorSessionId) =>
            new(StatisticsEventName.FeatureClicked.ToString(),
                new Dictionary<string, string>
                {
                    { "Event.StateBefore", before.ToString() },
                    { "Event.StateAfter", after.ToString() },
                    { "Event.Type", FeatureClickedType.SyncScrollToggle.ToString() },
                    { "Identifier", comparisonId.Value },
                    { "Event.CompareSelectorSession", compareSelectorSessionId.Value }
                });

        /// <summary>
        /// Unlike the side panel and sync scroll builders, this one adds the success flag,
        /// hard-coded to "true".
        /// </summary>
        public static LoggingDto BuildForViewModeSwitch(
            string before,
            string after,
            ComparisonId comparisonId,
            CompareSelectorSessionId compareSelectorSessionId) =>
            new(StatisticsEventName.FeatureClicked.ToString(),
                new Dictionary<string, string>
                {
                    { "Event.StateBefore", before },
                    { "Event.StateAfter", after },
                    { EventSuccess, "true" },
                    { "Event.Type", FeatureClickedType.ViewModeSwitch.ToString() },
                    { "Identifier", comparisonId.Value },
                    { "Event.CompareSelectorSession", compareSelectorSessionId.Value }
                });

        /// <summary>
        /// Uses its own ExportToPdfExecution event name and records the duration as a metric; it
        /// has no success flag, unlike BuildForExportToPdfClick.
        /// </summary>
        public static LoggingDto BuildForExportToPdf(
            double executionTime, ComparisonId comparisonId, CompareSelectorSessionId compareSelectorSessionId) =>
            new(
                analyticName: StatisticsEventName.ExportToPdfExecution.ToString(),
                properties: new Dictionary<string, string>
                {
                    { "Identifier", comparisonId.Value },
                    { "Event.CompareSelectorSession", compareSelectorSessionId.Value }
                },
                metrics: new Dictionary<string, double>
                {
                    { "Event.ExecutionTime", executionTime }
                });

        /// <summary>
        /// Common builder for start-argument events; source defaults to "unknown" when omitted, and
        /// the wrappers below pass their own source text.
        /// </summary>
        public static LoggingDto BuildForStartArgs(StartArgsType type, string source = "unknown") =>
            new(
                analyticName: StatisticsEventName.StartArgs.ToString(),
                properties: new Dictionary<string, string>
                {
                    {"Event.Source", source},
                    {"Event.Type", type.ToString()}
                });

        /// <summary>
        /// The add-in name becomes Event.Source and the type is fixed to OfficeAddIn;
        /// BuildForVstoAddInStart differs only in using VstoAddIn.
        /// </summary>
        public static LoggingDto BuildForAddInStart(string addInName) =>
            BuildForStartArgs(StartArgsType.OfficeAddIn, addInName);

        public static LoggingDto BuildForVstoAddInStart(string addInName) =>
            BuildForStartArgs(StartArgsType.VstoAddIn, addInName);

        /// <summary>
        /// Relies on the default source, so the event carries Event.Source "unknown" next to the
        /// Unknown type.
        /// </summary>
        public static LoggingDto BuildForUnknownStartParam() =>
            BuildForStartArgs(StartArgsType.Unknown);

        /// <summary>
        /// The export type is free text, not an enum value; summaryPg defaults to false and is
        /// stored as "True" or "False".
        /// </summary>
        public static LoggingDto BuildForExport(
            string type, ComparisonId comparisonId, CompareSelectorSessionId comparisonSessionId, bool summaryPg = false) =>
            new(StatisticsEventName.Export.ToString(),
                new Dictionary<string, string>
                {
                    {"Event.Type", type},
                    {"Event.IncludeSummaryPage", summaryPg.ToString()},
                    {"Identifier", comparisonId.Value},
                    {"Event.CompareSelectorSession", comparisonSessionId.Value}
                });

        /// <summary>
        /// Selected exports are joined with ", ", e.g. ["Pdf", "Word"] gives "Pdf, Word" and an
        /// empty sequence gives ""; a null sequence makes string.Join throw ArgumentNullException.
        /// Event.Type holds a StatisticsEventName value here, not a FeatureClickedType.
        /// </summary>
        public static LoggingDto BuildForEmail(
            IEnumerable<string> selectedExports, ComparisonId comparisonId, CompareSelectorSessionId comparisonSessionId) =>
            new(analyticName: StatisticsEventName.FeatureClicked.ToString(),
                properties: new Dictionary<string, string>
                {
                    { EventSuccess, "true" },
                    {"Event.Type", StatisticsEventName.EmailExports.ToString()},
                    {"Event.SelectedExports", string.Join(", ", selectedExports)},
                    {"Identifier", comparisonId.Value},
                    {"Event.CompareSelectorSession", comparisonSessionId.Value}
                });

        /// <summary>
        /// Same layout as BuildForEmail, with EmailLegalExports as Event.Type.
        /// </summary>
        public static LoggingDto BuildForLegalEmail(
            IEnumerable<string> selectedExports, ComparisonId comparisonId, CompareSelectorSessionId comparisonSessionId) =>
            new(StatisticsEventName.FeatureClicked.ToString(),
                new Dictionary<string, string>
                {
                    { EventSuccess, "true" },
                    {"Event.Type", StatisticsEventName.EmailLegalExports.ToString()},
                    {"Event.SelectedExports", string.Join(", ", selectedExports)},
                    {"Identifier", comparisonId.Value},
                    {"Event.CompareSelectorSession", comparisonSessionId.Value}
                });

        /// <summary>
        /// Success is fixed to "true" and the caller's print type is stored verbatim as Event.Type.
        /// </summary>
        public static LoggingDto BuildForLegalPrint(
            string type, ComparisonId comparisonId, CompareSelectorSessionId comparisonSessionId) =>
            new(
                analyticName: StatisticsEventName.FeatureClicked.ToString(),
                properties: new Dictionary<string, string>
                {
                    { EventSuccess, "true" },
                    {"Event.Type", type},
                    {"Identifier", comparisonId.Value},
                    {"Event.CompareSelectorSession", comparisonSessionId.Value}
                });

        /// <summary>
        /// OCR conversion timing; the success flag is always "true", as there is no parameter to
        /// report failure.
        /// </summary>
        public static LoggingDto BuildForExecutionOcrConversion(double time, string fileExtension, CompareSelectorSessionId comparisonSessionId) =>
                    new(
                        analyticName: StatisticsEventName.OcrConversion.ToString(),
                        properties: new Dictionary<string, string>
                        {
                            { EventSuccess, "true" },
                            {"Event.FileType", fileExtension},
                            {"Event.CompareSelectorSession", comparisonSessionId.Value}
                        },
                        metrics: new Dictionary<string, double>
                        {
                            { "Event.ExecutionTime", time }
                        });

        /// <summary>
        /// sourceExtension may be null: Nullable&lt;T&gt;.ToString() then returns an empty string,
        /// so the SourceExtension entry becomes "" instead of throwing.
        /// </summary>
        public static LoggingDto BuildForExecutionConversion(
            double time, FileExtension? sourceExtension, FileExtension targetExtension, CompareSelectorSessionId comparisonSessionId) =>
            new(StatisticsEventName.Conversion.ToString(),
                new Dictionary<string, string>
                {
                    { EventSuccess, "true" },
                    { "Event.Conversion.SourceExtension", sourceExtension.ToString() ?? string.Empty },
                    { "Event.Conversion.TargetExtension", targetExtension.ToString() ?? string.Empty },
                    { "Event.CompareSelectorSession", comparisonSessionId.Value }
                },
                new Dictionary<string, double>
                {
                    { "Event.ExecutionTime", time }
                });

        /// <summary>
        /// Same key layout as BuildForOptionChange; only the event name differs.
        /// </summary>
        public static LoggingDto BuildForSettingChange(
            string name, string stateBefore, string stateAfter) =>
            new(StatisticsEventName.SettingChanged.ToString(),
                new Dictionary<string, string>
                {
                    { "Event.Type", name },
                    { "Event.StateBefore", stateBefore },
                    { "Event.StateAfter", stateAfter },
                });

        /// <summary>
        /// Mirror of BuildForSettingChange under the OptionChanged event name.
        /// </summary>
        public static LoggingDto BuildForOptionChange(
            string name, string stateBefore, string stateAfter) =>
            new(StatisticsEventName.OptionChanged.ToString(),
                new Dictionary<string, string>
                {
                    { "Event.Type", name },
                    { "Event.StateBefore", stateBefore },
                    { "Event.StateAfter", stateAfter },
                });

        /// <summary>
        /// Bulk-mode option change: logged under BulkUi and tagged with the bulk session text in
        /// Event.Bulk.Id.
        /// </summary>
        public static LoggingDto BuildForOptionInBulkChange(
            string name, string stateBefore, string stateAfter, string bulkCompareSession) =>
            new(StatisticsEventName.BulkUi.ToString(),
                new Dictionary<string, string>
                {
                    { "Event.Type", name },
                    { "Event.StateBefore", stateBefore },
                    { "Event.StateAfter", stateAfter },
                    { "Event.Bulk.Id", bulkCompareSession },
                });

        /// <summary>
        /// Logged under the OptionChanged event name with the bulk session and browse type;
        /// Event.Type holds the caller's name.
        /// </summary>
        public static LoggingDto BuildForFilesSelectedInBulk(
            string name, string source, string browseType, string bulkCompareSession)
            =>
            new(StatisticsEventName.OptionChanged.ToString(),
                new Dictionary<string, string>
                {
                    { "Event.Type", name },
                    { "Event.Source", source },
                    { "Event.Bulk.BrowseType", browseType },
                    { "Event.Bulk.Id", bulkCompareSession },
                });

        /// <summary>
        /// The caller's dictionary is handed to LoggingDto as the properties; no keys are added or
        /// renamed here.
        /// </summary>
        public static LoggingDto BuildForRedlineSettingsChange(Dictionary<string, string> properties) =>
            new(
                analyticName: StatisticsEventName.RedlineProfileSettingsChanged.ToString(),
                properties: properties);

        /// <summary>
        /// The TimeSpan is converted to milliseconds, e.g. 1.5 seconds becomes 1500. The SharePoint
        /// login and logout builders below follow the same layout under their own event names.
        /// </summary>
        public static LoggingDto BuildForExecutionImanageLogin(TimeSpan time, bool success) =>
            new(StatisticsEventName.ImanageSettingsLogin.ToString(),
                new Dictionary<string, string>
                {
                    { EventSuccess, success.ToString() }
                },
                new Dictionary<string, double>
                {
                    { "Event.ExecutionTime", time.TotalMilliseconds }
                });

        public static LoggingDto BuildForExecutionSharePointLogin(TimeSpan time, bool success) =>
            new(StatisticsEventName.SharePointSettingsLogin.ToString(),
                new Dictionary<string, string>
                {
                    { EventSuccess, success.ToString() }
                },
                new Dictionary<string, double>
                {
                    { "Event.ExecutionTime", time.TotalMilliseconds }
                });

        public static LoggingDto BuildForExecutionSharePointLogout(TimeSpan time, bool success) =>
            new(StatisticsEventName.SharePointSettingsLogout.ToString(),
                new Dictionary<string, string>
                {
                    { EventSuccess, success.ToString() }
                },
                new Dictionary<string, double>
                {
                    { "Event.ExecutionTime", time.TotalMilliseconds }
                });

        /// <summary>
        /// totalSeconds is stored unchanged under Event.ExecutionTime, with no conversion, unlike
        /// the TimeSpan-based login builders that store milliseconds.
        /// </summary>
        public static LoggingDto BuildForExecutionOfRedlineSummaryPage(
            double totalSeconds, bool success, ComparisonId comparisonContextId) =>
            new(StatisticsEventName.RedlineSummaryPage.ToString(),
                new Dictionary<string, string>
                {
                    { EventSuccess, success.ToString() },
                    { "Identifier", comparisonContextId.Value }
                },
                new Dictionary<string, double>
                {
                    { "Event.ExecutionTime", totalSeconds }
                });

        /// <summary>
        /// Success is derived from errorType, where null means success. An empty string counts as
        /// failure yet adds no ErrorType key, since the later check uses IsNullOrEmpty: errorType
        /// "" gives Event.Success "False" with no ErrorType.
        /// </summary>
        public static LoggingDto BuildForTextOnlyPreviewExecution(
            int leftInputTextLength, int rightInputTextLength, double totalSeconds,
            CompareSelectorSessionId compareSelectorSessionId, string errorType = null)
        {
            // Index initializers assign rather than Add, so a repeated key would overwrite instead
            // of throwing; the text lengths are formatted with InvariantCulture.
            var properties = new Dictionary<string, string>
            {
                [EventSuccess] = (errorType == null).ToString(),
                ["Event.CompareSelectorSession"] = compareSelectorSessionId.Value,
                ["LeftInputTextLength"] = leftInputTextLength.ToString(CultureInfo.InvariantCulture),
                ["RightInputTextLength"] = rightInputTextLength.ToString(CultureInfo.InvariantCulture)
            };

            if (!string.IsNullOrEmpty(errorType)) properties["ErrorType"] = errorType;

            var dimensions = new Dictionary<string, double>
            {
                ["Event.ExecutionTime"] = totalSeconds
            };
            // Literal event name rather than a StatisticsEventName member.
            const string textOnlyPreviewExecutionEventName = "TextOnlyPreview.Execution";
            return new LoggingDto(analyticName: textOnlyPreviewExecutionEventName, properties, dimensions);
        }

        /// <summary>
        /// Merge timing keyed by comparison id; the seconds value is stored unchanged.
        /// </summary>
        public static LoggingDto BuildForExecutionOfMerge(
            double totalSeconds, bool success, ComparisonId comparisonId) =>
            new(StatisticsEventName.MergeDocuments.ToString(),
                new Dictionary<string, string>
                {
                    { EventSuccess, success.ToString() },
                    { "Identifier", comparisonId.Value }
                },
                new Dictionary<string, double>
                {
                    { "Event.ExecutionTime", totalSeconds }
                });

        /// <summary>
        /// The help article name is stored as Event.Type.
        /// </summary>
        public static LoggingDto BuildForHelpArticleOpen(string name) =>
            new(StatisticsEventName.HelpArticleOpen.ToString(),
                new Dictionary<string, string>
                {
                    {"Event.Type", name}
                });

        /// <summary>
        /// Build for Imanage start parameter
        /// </summary>
        public static LoggingDto BuildForImanageStart() =>
            BuildForStartArgs(StartArgsType.Imanage, "imanage");

        /// <summary>
        /// Build for NetDocuments start parameter
        /// </summary>
        public static LoggingDto BuildForNetDocumentsStart() =>
            BuildForStartArgs(StartArgsType.NetDocuemnts, "netdocuments");

        /// <summary>
        /// Each source-specific starter like this one pins a lowercase literal as Event.Source
        /// together with the matching StartArgsType.
        /// </summary>
        public static LoggingDto BuildForRenvobexStart() =>
            BuildForStartArgs(StartArgsType.Renvobex, "renvobex");

        /// <summary>
        /// Same pattern as BuildForRenvobexStart, for Worldox.
        /// </summary>
        public static LoggingDto BuildForWorldoxStart() =>
            BuildForStartArgs(StartArgsType.Worldox, "worldox");

        /// <summary>
        /// Uses its own SystemVerification.* key prefix instead of Event.*; a null error is logged
        /// as an empty string, so StepErrorMessage is always present.
        /// </summary>
        public static LoggingDto BuildForSystemVerificationStep(string name, bool success, string id, string error = null) =>
            new(StatisticsEventName.SystemVerification.ToString(),
                new Dictionary<string, string>
                {
                    { "SystemVerification.RunId", id },
                    { "SystemVerification.StepName", name },
                    { "SystemVerification.StepSuccess", success.ToString() },
                    { "SystemVerification.StepErrorMessage", error ?? string.Empty }
                });
        /// <summary>
        /// Null, empty or whitespace-only dialog types are logged as "Unknown"; other values are
        /// trimmed, e.g. "  Save " becomes "Save".
        /// </summary>
        public static LoggingDto BuildForDialogShown(string dialogType) =>
          new LoggingDto(
              analyticName: StatisticsEventName.DialogShown.ToString(),
              properties: new Dictionary<string, string>
              {
                  { "Event.Type", string.IsNullOrWhiteSpace(dialogType) ? "Unknown" : dialogType.Trim() },
              });
        /// <summary>
        /// Third BuildForFeature overload: records the source text next to the feature type, with
        /// no success flag or ids.
        /// </summary>
        public static LoggingDto BuildForFeature(FeatureClickedType featureClickedType , string source) =>
           new(StatisticsEventName.FeatureClicked.ToString(),
               new Dictionary<string, string>
               {
                   {"Event.Source",source},
                   {"Event.Type", featureClickedType.ToString()},
               });

        /// <summary>
        /// Sorts metadata pairs by whether the value parses as a number: numbers are bucketed and
        /// go to metrics, everything else to properties, both under Event.Document.&lt;key&gt;.
        /// Entries are added with Add, so a key repeated within the same category throws
        /// ArgumentException.
        /// </summary>
        public static LoggingDto BuildForFileMetadata(string fileExtension, IEnumerable<(string, string)> metadata)
        {
            var properties = new Dictionary<string, string>
            {
                { "Event.FileType", fileExtension }
            };

            var metaDimensions = new Dictionary<string, double>();

            foreach (var (key, value) in metadata)
            {
                // Author fields are dropped before any parsing, so they reach neither dictionary.
                if (key == "Author" || key == "LastAuthor")
                    continue;

                // double.TryParse uses the current culture, so the same text can parse
                // differently, or not at all, on machines with different number formats.
                if (double.TryParse(value, out var num))
                {
                    // Only the bucket is logged, not the raw number; e.g. a value of 347 is stored
                    // as 300.
                    var normalizedValue = GetHistogramBase(num);
                    metaDimensions.Add($"Event.Document.{key}", normalizedValue);
                }
                else
                {
                    // Non-numeric text, including empty strings, is stored verbatim.
                    properties.Add($"Event.Document.{key}", value);
                }
            }

            return new LoggingDto(
                analyticName: StatisticsEventName.DocumentMetadata.ToString(),
                properties: properties,
                metrics: metaDimensions);
        }

        /// <summary>
        /// Rounds down to a coarse bucket by order of magnitude: below 10 gives 1 (including 0 and
        /// negatives), 10 to 99 goes to tens (57 gives 50), 100 to 999 to hundreds (340 gives 300),
        /// 1000 to 9999 to thousands (2500 gives 2000), and larger to ten-thousands (123456 gives
        /// 120000).
        /// </summary>
        private static double GetHistogramBase(double num)
        {
            if (num < 10) return 1;
            if (num < 100) return Math.Floor(num / 10.0) * 10;
            if (num < 1000) return Math.Floor(num / 100.0) * 100;
            if (num < 10000) return Math.Floor(num / 1000.0) * 1000;
            return Math.Floor(num / 10000.0) * 10000;
        }

        /// <summary>
        /// Flattens key/value pairs into properties named
        /// Event.&lt;namespace&gt;Settings.&lt;key&gt;; e.g. namespace "Redline" and key "Mode"
        /// give Event.RedlineSettings.Mode, with the value's ToString() text.
        /// </summary>
        public static LoggingDto BuildForGroupPolicySettings(
            IEnumerable<KeyValuePair<string, object>> keyValuePairs,
            string settingsNamespace)
        {
            var properties = new Dictionary<string, string>();

            foreach (var keyValuePair in keyValuePairs)
            {
                // The empty catch drops any pair that fails, such as a null Value
                // (NullReferenceException) or a duplicate key (ArgumentException from Add), so one
                // bad entry does not stop the rest from being logged.
                try
                {
                    properties.Add($"Event.{settingsNamespace}Settings.{keyValuePair.Key}",
                        keyValuePair.Value.ToString() ?? string.Empty);
                }
                catch
                {
                    // ignored
                }
            }

            return new LoggingDto(
                analyticName: StatisticsEventName.GroupPolicyConfiguration.ToString(),
                properties: properties);
        }

        /// <summary>
        /// Shares the GroupPolicyConfiguration event name with BuildForGroupPolicySettings but logs
        /// only the admin profile text.
        /// </summary>
        public static LoggingDto BuildForAdminRedlineProfiles(string profile) =>
            new(
                analyticName: StatisticsEventName.GroupPolicyConfiguration.ToString(),
                properties: new Dictionary<string, string>
                {
                    { "Event.AdminRedlineProfile", profile }
                });

        /// <summary>
        /// Both recent-files dialog events use literal event names rather than StatisticsEventName
        /// members.
        /// </summary>
        public static LoggingDto BuildForRecentFilesDialogOpened(string source)
        {
            var properties = new Dictionary<string, string>
            {
                { "Event.Source", source }
            };

            return new LoggingDto(
                analyticName: @"RecentFilesDialogOpened",
                properties: properties);
        }

        /// <summary>
        /// HasSelection is stored as "True" or "False" from bool.ToString().
        /// </summary>
        public static LoggingDto BuildForRecentFilesDialogClosed(string source, bool hasSelection)
        {
            var properties = new Dictionary<string, string>
            {
                { "Event.Source", source },
                { "Event.HasSelection", hasSelection.ToString() }
            };

            return new LoggingDto(
                analyticName: @"RecentFilesDialogClosed",
                properties: properties);
        }

        /// <summary>
        /// The size is divided by 1024 and rounded to two decimals, the same computation as
        /// NormaliseFileSizeKb; e.g. 2048 gives 2 and 5000 gives 4.88 (5000 / 1024 = 4.8828125).
        /// </summary>
        public static LoggingDto BuildForLoadLocalFile(string extension, double fileSize, string source)
        {
            var normalizedFileSize = Math.Round(fileSize / 1024.0, 2);

            var dimensions = new Dictionary<string, double>
            {
                { "Event.FileSize", normalizedFileSize }
            };

            var properties = new Dictionary<string, string>
            {
                { "Event.FileType", extension },
                { "Event.Source", source }
            };

            return new LoggingDto(
                analyticName: StatisticsEventName.LoadLocalCopy.ToString(),
                properties: properties,
                metrics: dimensions);
        }
    }
    // ReSharper restore UnusedMember.Global
}
