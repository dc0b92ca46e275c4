using System;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Lornetec.CompareTool.BackgroundWorker;
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.CompareTool.ComparisonDisplay;

namespace Lornetec.CompareTool.CompareSelector;

internal static class SettingsTabExtensions
{
    /// <summary>
    /// Maps each settings tab to the section id the settings page opens at. Any SettingsTab value
    /// not listed here throws ArgumentOutOfRangeException, so a new enum member needs its own case.
    /// </summary>
    public static string ToSectionId(this SettingsTab tab) => tab switch
    {
        SettingsTab.RedlineProfiles => "redline-profiles",
        SettingsTab.SideBySide => "side-by-side",
        SettingsTab.CompareSelector => "compare-selector",
        SettingsTab.CompareViewer => "compare-viewer",
        SettingsTab.ScannedDocuments => "scanned-documents",
        SettingsTab.OpeningSavingFiles => "opening-saving-files",
        SettingsTab.QuickCompare => "one-click-compare",
        SettingsTab.DmsConnections => "dms-connections",
        SettingsTab.AddIns => "add-ins",
        SettingsTab.LanguageStartupPrivacy => "language-startup-privacy",
        SettingsTab.License => "license",
        SettingsTab.HelpTroubleshooting => "help-troubleshooting",
        SettingsTab.Internal => "internal",
        _ => throw new ArgumentOutOfRangeException(nameof(tab), tab, null)
    };
}

/// <summary>
/// A null tab is the default and carries no section to open at.
/// </summary>
public class OpenSettingsMessage(SettingsTab? tab = null) : ValueChangedMessage<SettingsTab?>(tab);

/// <summary>
/// Requests that a tab be closed.
/// May or may not result in an actual tab closing, depending on if it's a compare-viewer tab or a compare-selector tab.
/// Though, they are treated the same by the caller: just close the request TabId(s) regardless of type.
/// </summary>
public sealed class CloseTabMessage(TabId id) : ValueChangedMessage<TabId>(id);

/// <summary>
/// Carries the tab to select; the bool reply comes from whichever recipient answers the request.
/// </summary>
public sealed class SelectTabRequest(TabId id) : RequestMessage<bool>
{
    public TabId TabId => id;
}

/// <summary>
/// Opens the file-selection screen in a tab; parameters default to null.
/// </summary>
public class OpenCompareSelectorMessage(IComparisonLauncherParams? parameters = null) : ValueChangedMessage<IComparisonLauncherParams?>(parameters);

/// <summary>
/// Same payload as OpenCompareSelectorMessage, but asks for a separate window instead of a tab.
/// </summary>
public class OpenCompareSelectorWindowMessage(IComparisonLauncherParams? parameters = null) : ValueChangedMessage<IComparisonLauncherParams?>(parameters);

/// <summary>
/// Requests all the existing (sub-)shells to be closed.
/// </summary>
public class CloseAllShellsMessage;
