/*
 * Supplies the user's saved viewer defaults: shown change kinds, side panel visibility, view mode,
 * font size change threshold and keyboard shortcuts.
 */
using ElraVan.WebHost;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// The user's saved viewer defaults.
/// </summary>
public interface IViewerDefaultStateProvider
{
    ELegacyVisibleOperationsKindCustomization GetDefaultChangesType();

    EChangeListVisibility GetDefaultSidePanelVisibility();

    EViewType GetDefaultViewMode();

    float GetFontSizeChangeThreshold();

    IKeyboardShortcuts GetDefaultKeyboardShortcuts();
}
