using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.SettingsUi.Settings.CommandHandlers;
using Lornetec.WebFrame.Abstractions.Settings;
using Lornetec.WebFrame.Abstractions.Transport;
using log4net;
using Xunit;

namespace Lornetec.Desktop.Tests;

/// <summary>
/// The status-tag commands of the settings page, against the stored tag list.
/// </summary>
public sealed class StatusTagsCommandHandlerTests
{
    /// <summary>
    /// The editable flags are all true, so the handler is never blocked by a locked setting.
    /// </summary>
    private sealed class StoredSettings : IFrontendSettingsProvider
    {
        public string? OutputFilenamePatternGlobal { get; set; }
        public bool OutputFilenamePatternGlobalEditable => true;
        public bool ThreePaneShowCommentsGlobal { get; set; }
        public bool ThreePaneShowCommentsGlobalEditable => true;
        public ViewerViewMode DefaultViewerViewMode { get; set; }
        public bool RememberViewerFilters { get; set; }
        public bool RememberViewerFiltersEditable => true;
        public string? PersistedViewerValues { get; set; }
        public string? CustomStatusTags { get; set; }
        public bool CustomStatusTagsEditable => true;
    }

    [Fact]
    public void Adding_a_tag_leaves_a_stored_value_it_cannot_read_as_it_was()
    {
        // stored in another shape than the list of tags the handler reads
        const string stored = "{\"reviewed\":\"#4CAF50\",\"pending\":\"#FF9800\"}";
        var settings = new StoredSettings { CustomStatusTags = stored };
        // Replies sent through the transport are discarded; only the stored value is checked.
        using var transport = new TransportHost(_ => { });
        using var binder = new SettingsBinder(transport);
        using var handler = new StatusTagsCommandHandler(transport, binder, LogManager.GetLogger(typeof(StatusTagsCommandHandlerTests)), settings);
        // Register must come before the message, or the command finds no handler.
        handler.Register();

        transport.HandleMessage("{\"type\":\"command\",\"name\":\"tags.add\",\"payload\":{\"label\":\"Signed\",\"color\":\"#2196F3\"}}");

        // The unreadable value must not be overwritten by a list holding only the new tag.
        Assert.Equal(stored, settings.CustomStatusTags);
    }
}
