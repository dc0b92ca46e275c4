namespace ElraVan.WebHost;

/// <summary>Stable command, event, and state key names for the multi-pane log viewer web app.</summary>
public class LogViewerTransport
{
    /// <summary>The log text pushed with <see cref="EventNames.LogsContent"/>.</summary>
    public string? Content { get; set; }

    /// <summary>Whether <see cref="Content"/> holds only the end of a log file too large to send whole.</summary>
    public bool IsTruncated { get; set; }

    /// <summary>Stable command names sent from the multi-pane log viewer web app to the host.</summary>
    public static class Commands
    {
        /// <summary>Notifies the host that the web app finished loading.</summary>
        public const string AppReady = "app.ready";

        /// <summary>Requests the host pause or resume tailing the current log file.</summary>
        public const string LogsSetTailingPaused = "logs.setTailingPaused";

        /// <summary>Requests the host switch to a named log file.</summary>
        public const string LogsSwitchFile = "logs.switchFile";

        /// <summary>Requests the host open the log folder in the OS file manager.</summary>
        public const string LogsOpenFolder = "logs.openFolder";

        /// <summary>Requests the host export the active log file.</summary>
        public const string LogsExport = "logs.export";

        /// <summary>Requests the host push the current log file content again.</summary>
        public const string LogsRefresh = "logs.refresh";
    }

    /// <summary>Stable host-to-web event names used by the multi-pane log viewer web app.</summary>
    public static class EventNames
    {
        /// <summary>Publishes the current log content payload.</summary>
        public const string LogsContent = "logs.content";

        /// <summary>Publishes a host log error message for the log viewer web app.</summary>
        public const string LogsError = "logs.error";
    }

    /// <summary>Stable host state names restored by the multi-pane log viewer.</summary>
    public static class StateKeys
    {
        /// <summary>The currently selected log file name.</summary>
        public const string LogsCurrentFile = "logs.currentFile";

        /// <summary>Whether tailing of the log file is currently paused.</summary>
        public const string LogsTailingPaused = "logs.tailingPaused";

        /// <summary>The available log file names.</summary>
        public const string LogsAvailableFiles = "logs.availableFiles";
    }
}
