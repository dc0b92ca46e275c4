using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.Exporters;
using Lornetec.CompareTool.Exporters.FileGeneration;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;

namespace Lornetec.CompareTool.Exporters.AllTabs;

/// <summary>
/// Why a tab output is skipped by All Tabs Export.
/// </summary>
public enum TabExportExclusion
{
    /// <summary>
    /// None means the tab is exported; the other values give the reason it is skipped.
    /// </summary>
    None,
    NotAComparison,
    StillComparing,
    UnsupportedOutput
}
