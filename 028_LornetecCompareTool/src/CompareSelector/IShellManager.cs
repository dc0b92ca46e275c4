/*
 * Declares the shell window operations that other code calls: opening a comparison view, a
 * comparison from a selector, a compare selector, settings, a direct-export tab or a departures
 * tab, and checking or notifying the departures tab.
 */
using System;
using Lornetec.CompareTool.BackgroundWorker;
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.DeparturesViewer;
using Lornetec.CompareTool.Ioc;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using ElraVan.WebHost.ComparisonViewer;
using Lornetec.ExceptionHandling;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// Opens comparisons, selectors, settings and export tabs in the shell windows.
/// </summary>
public interface IShellManager
{
    /// <summary>
    /// selectOperationIds and run are optional and arrive as null when the caller leaves them out.
    /// </summary>
    void OpenCompareView(IComparisonResult result, CompareWindowTempFilesSetBase tempFilesSet, ComparisonViewerConfig config, string[] selectOperationIds = null, ComparisonRunScope run = null);

    void OpenComparisonFromSelectorContext(ComparisonLaunchSettings launchSettings, ComparisonInputFileContext inputContext, CompareDescriptor descriptor, TabId sourceTabId);

    /// <summary>
    /// parameters and onScreen may both be omitted (null); the returned id identifies the selector
    /// session that was opened.
    /// </summary>
    CompareSelectorSessionId OpenCompareSelector(IComparisonLauncherParams parameters = null, Action onScreen = null);

    void OpenSettings(SettingsTab? initialTab = null);

    /// <summary>
    /// rememberedChoiceAlreadyResolved is false unless the caller passes true.
    /// </summary>
    void OpenDirectExportTab(DirectExportPostProcessorResult configuration, PreprocessedComparisonContext preprocessedContext, bool rememberedChoiceAlreadyResolved = false);

    /// <summary>
    /// nextSteps and profiles are typed as object and default to null.
    /// </summary>
    void OpenDeparturesTab(string jsonFilePath, DeparturesViewerCallbacks callbacks, object nextSteps = default, object profiles = default);

    bool IsDeparturesTabOpen();

    void NotifyDeparturesRerunFailed(string reason);
}
