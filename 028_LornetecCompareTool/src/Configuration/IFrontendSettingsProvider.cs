using Lornetec.CompareRunner;

namespace Lornetec.CompareTool.Configuration;

/// <summary>
/// Provides the user's preferred settings and choices for comparison outputs,
/// so that these can be sent to the Frontend.
/// </summary>
public interface IFrontendSettingsProvider
{
    /// <summary>
    /// Gets or sets the global filename pattern used for comparison exports.
    /// </summary>
    string? OutputFilenamePatternGlobal { get; set; }

    /// <summary>
    /// Gets whether the <see cref="OutputFilenamePatternGlobal"/> setting is editable.
    /// </summary>
    bool OutputFilenamePatternGlobalEditable { get; }

    /// <summary>
    /// Gets or sets whether tracked-change comments are shown in the three-pane Revisions View.
    /// </summary>
    bool ThreePaneShowCommentsGlobal { get; set; }

    /// <summary>
    /// Gets whether the <see cref="ThreePaneShowCommentsGlobal"/> setting may be changed at runtime.
    /// </summary>
    bool ThreePaneShowCommentsGlobalEditable { get; }

    /// <summary>
    /// Gets or sets which view mode the viewer starts in when opening a comparison output.
    /// </summary>
    ViewerViewMode DefaultViewerViewMode { get; set; }

    /// <summary>
    /// Gets or sets the remember-filters preference.
    /// </summary>
    bool RememberViewerFilters { get; set; }

    /// <summary>
    /// Gets whether the <see cref="RememberViewerFilters"/> setting is editable.
    /// </summary>
    bool RememberViewerFiltersEditable { get; }

    /// <summary>
    /// Gets or sets the persisted viewer filter snapshot, as a JSON-serialized
    /// <see cref="Lornetec.CompareTool.SettingsUi.QuickCompareSettings.ViewerFilterState"/>.
    /// Null when no snapshot has been persisted yet.
    /// </summary>
    string? PersistedViewerValues { get; set; }

    /// <summary>
    /// Gets or sets the custom user-defined status tags persisted as JSON.
    /// </summary>
    string? CustomStatusTags { get; set; }

    /// <summary>
    /// Gets whether the <see cref="CustomStatusTags"/> setting is editable.
    /// </summary>
    bool CustomStatusTagsEditable { get; }
}
