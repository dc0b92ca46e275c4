/*
 * Copies settings from one V2 redline profile onto their V3 global settings, touching only globals
 * that still hold their default value, and leaves the profiles unchanged.
 * LiftToGlobalsFromV2Container picks the source profile, converts each V2 value to its V3 form
 * through the private mapping helpers, writes each global only where it is unchanged, and logs one
 * line recording every field as WROTE or SKIPPED.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Profiles.Serialization.V2;
using Lornetec.CompareTool.CustomControls.TagsControl;
using Lornetec.ExceptionHandling;
using Lornetec.CompareRunner;
using log4net;

namespace Lornetec.CompareTool.Profiles.Migration;

/// <summary>
/// V2 -> V3 one-time lift of redline-profile settings to their global homes.
/// 
/// Does not touch profiles themselves.
/// </summary>
internal static class RedlineProfileToGlobalLift
{
    /// <summary>
    /// Second-choice source profile name, used when no profile matches the repository's current
    /// default name.
    /// </summary>
    private const string DefaultProfileName = "Basic";

    private static readonly ILog LogV3 = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// One-time lift: copy redline-profile fields onto their V3 global homes,
    /// but ONLY where the V3 target is still at its default (i.e. the user
    /// hasn't already customized the new home). This prevents trampling a
    /// user's preferences with their old V2-inherited profile values.
    /// 
    /// Fields considered:
    ///   OutputFilenamePattern         -> FrontendSettings.OutputFilenamePatternGlobal
    ///   ThreePaneShowComments         -> FrontendSettings.ThreePaneShowCommentsGlobal
    ///   StripPdfLineNumbers           -> DesktopSettings.StripPdfLineNumbersGlobal
    ///   DefaultViewMode               -> FrontendSettings.DefaultViewerViewMode
    ///   DefaultSummaryPagePosition    -> DesktopSettings.SummaryPagePosition
    /// </summary>
    public static void LiftToGlobalsFromV2Container(
        RedlineProfilesContainerDtoV2 container,
        IDesktopSettingsProvider desktopSettings,
        IFrontendSettingsProvider frontendSettings)
    {
        // A null profile list is treated as empty, so the method returns without touching any
        // setting.
        var profiles = container.Profiles?.ToList() ?? new List<RedlineProfileDtoV2>();
        if (profiles.Count == 0)
        {
            LogV3.Info("V2->V3 lift: container has no profiles, skipping");
            return;
        }

        var defaultName = RedlineProfileRepository.CurrentDefaultProfileName;
        // Source choice order: a profile named like the current default (case-insensitive), then
        // one named "Basic", then the first profile; with two profiles "Legal" and "basic" and a
        // default of "Legal", "Legal" wins.
        var source = profiles.FirstOrDefault(p =>
            string.Equals(p.Name, defaultName, StringComparison.OrdinalIgnoreCase))
                     ?? profiles.FirstOrDefault(p =>
                         string.Equals(p.Name, DefaultProfileName, StringComparison.OrdinalIgnoreCase))
                     ?? profiles[0];

        // A missing V2 pattern becomes an empty string before translation; missing boolean flags
        // below fall back to true.
        var outputFilenamePattern  = RichTaggingBoxTagHelper.TranslateV1PatternToV2(source.FilenameOutputFormat ?? string.Empty);
        var threePaneShowComments   = source.ThreePaneShowComments ?? true;
        var stripPdfLineNumbers     = source.StripPdfLineNumbers  ?? true;
        // A missing V2 view mode becomes SingleDocument, and ToNewViewerViewMode then maps every
        // mode except Inline to SingleDocument.
        var newV3ViewerViewMode     = ToNewViewerViewMode(
            ToWorkingViewerViewMode(source.DefaultViewMode, ViewerViewMode.SingleDocument));
        var summaryNewPagePosition  = ToNewPagePosition(
            ToWorking(source.DefaultSummaryPagePosition, SummaryPagePosition.Skipped));

        string outputFilenamePatternResult;
        string showCommentsResult;
        string stripResult;
        string viewModeResult;
        string summaryResult;

        try
        {
            // Each branch uses a tuple whose first element performs the assignment and whose Item2
            // yields the log text, so writing and reporting happen in one expression; an empty or
            // null pattern counts as the default here.
            outputFilenamePatternResult = string.IsNullOrEmpty(frontendSettings.OutputFilenamePatternGlobal)
                ? (frontendSettings.OutputFilenamePatternGlobal = outputFilenamePattern, $"WROTE '{outputFilenamePattern}'").Item2
                : $"SKIPPED (already customized to '{frontendSettings.OutputFilenamePatternGlobal}')";

            // For both boolean globals, true is read as the default, so a global already set to
            // false is kept and never overwritten.
            showCommentsResult = frontendSettings.ThreePaneShowCommentsGlobal
                ? (frontendSettings.ThreePaneShowCommentsGlobal = threePaneShowComments, $"WROTE {threePaneShowComments}").Item2
                : $"SKIPPED (already customized to {frontendSettings.ThreePaneShowCommentsGlobal})";

            stripResult = desktopSettings.StripPdfLineNumbersGlobal
                ? (desktopSettings.StripPdfLineNumbersGlobal = stripPdfLineNumbers, $"WROTE {stripPdfLineNumbers}").Item2
                : $"SKIPPED (already customized to {desktopSettings.StripPdfLineNumbersGlobal})";

            // Only the zero value of ViewerViewMode counts as the default; any other value is
            // kept.
            viewModeResult = frontendSettings.DefaultViewerViewMode != default(ViewerViewMode)
                ? $"SKIPPED (already customized to {frontendSettings.DefaultViewerViewMode})"
                : (frontendSettings.DefaultViewerViewMode = newV3ViewerViewMode, $"WROTE {newV3ViewerViewMode}").Item2; 

            // Start counts as the default here; for example a missing V2 position becomes Skipped
            // and overwrites a global still at Start.
            summaryResult = desktopSettings.SummaryPagePosition is not NewPagePosition.Start
                ? $"SKIPPED (already customized to {desktopSettings.SummaryPagePosition})"
                : (desktopSettings.SummaryPagePosition = summaryNewPagePosition, $"WROTE {summaryNewPagePosition}").Item2; 
        }
        catch (Exception e)
        {
            // The failure is reported, then rethrown; globals assigned earlier in the block stay
            // assigned.
            TrackInsightsPubSub.Instance.TrackCustomRequest(
                LoggingDtoBuilder.BuildForMigrationFailure("RedlineProfileToGlobalV2Lift", e));
            throw;
        }

        // Logged only after all five fields were handled without an exception.
        LogV3.Info(
            $"V2->V3 redline-profile -> global lift done: " +
            $"OutputFilenamePattern: {outputFilenamePatternResult}; " +
            $"ThreePaneShowComments: {showCommentsResult}; " +
            $"StripPdfLineNumbers: {stripResult}; " +
            $"DefaultViewerViewMode: {viewModeResult}; " +
            $"SummaryPagePosition: {summaryResult} " +
            $"(across {profiles.Count} profile(s), defaultProfile='{source.Name}')");
    }

    /// <summary>
    /// Collapses every mode except Inline to SingleDocument.
    /// </summary>
    private static ViewerViewMode ToNewViewerViewMode(ViewerViewMode value) =>
        value switch
        {
            ViewerViewMode.Inline => ViewerViewMode.Inline,
            _                           => ViewerViewMode.SingleDocument
        };

    /// <summary>
    /// Delegates to MigrationUtils.ConvertEquivalent, passing defaultValue as the fallback
    /// argument.
    /// </summary>
    private static ViewerViewMode ToWorkingViewerViewMode(ViewerViewModeDtoV2? dto, ViewerViewMode defaultValue) =>
        MigrationUtils.ConvertEquivalent<ViewerViewModeDtoV2, ViewerViewMode>(dto, defaultValue);

    internal static SummaryPagePosition ToWorking(SummaryPagePositionDtoV2? dto, SummaryPagePosition defaultValue) =>
        MigrationUtils.ConvertEquivalent<SummaryPagePositionDtoV2, SummaryPagePosition>(dto, defaultValue);

    /// <summary>
    /// One-to-one mapping of the four named positions; any other value, such as an undefined cast
    /// integer, throws ArgumentOutOfRangeException.
    /// </summary>
    internal static NewPagePosition ToNewPagePosition(SummaryPagePosition value)
    {
        return value switch
        {
            SummaryPagePosition.Skipped => NewPagePosition.Skipped,
            SummaryPagePosition.Start   => NewPagePosition.Start,
            SummaryPagePosition.End     => NewPagePosition.End,
            SummaryPagePosition.Both    => NewPagePosition.Both,
            _                           => throw new ArgumentOutOfRangeException(nameof(value), value, null)
        };
    }
}
