using Lornetec.CompareTool.Viewer;
using ElraVan.WebHost;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// Adapter that delegates viewer default state to the static
/// <see cref="ViewerStateHelper"/> so other assemblies get the user's saved defaults
/// without depending on this assembly directly.
/// </summary>
public class ViewerDefaultStateProvider : IViewerDefaultStateProvider
{
    /// <summary>
    /// Every member only forwards to ViewerStateHelper, so values are read fresh on each call with
    /// no caching here.
    /// </summary>
    public ELegacyVisibleOperationsKindCustomization GetDefaultChangesType()
        => ViewerStateHelper.GetDefaultChangesType();

    public EChangeListVisibility GetDefaultSidePanelVisibility()
        => ViewerStateHelper.GetDefaultSidePanelVisibility();

    public EViewType GetDefaultViewMode()
        => ViewerStateHelper.GetDefaultViewMode();

    public float GetFontSizeChangeThreshold()
        => ViewerStateHelper.GetFontSizeChangeThreshold();

    public IKeyboardShortcuts GetDefaultKeyboardShortcuts()
        => ViewerStateHelper.GetDefaultKeyboardShortcuts();
}
