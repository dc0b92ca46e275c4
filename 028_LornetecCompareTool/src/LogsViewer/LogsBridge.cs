using Lornetec.CompareTool.LogsViewer;
using System.Diagnostics.CodeAnalysis;
namespace Lornetec.CompareTool.LogsViewer
{
    /// <summary>
    /// Provides access to log viewing commands
    /// </summary>
    public class LogsBridge
    {
        private readonly LogsViewModel LogsViewModel;

        /// <summary>
        /// Every command is forwarded to the view model passed here; nothing is checked or queued,
        /// so the bridge has no state of its own beyond that reference.
        /// </summary>
        public LogsBridge(LogsViewModel viewModel)
        {
            LogsViewModel = viewModel;
        }

        /// <summary>
        /// Pause or resume tailing.
        /// </summary>
        public void SetTailingPaused(bool paused)
        {
            LogsViewModel.SetTailingPaused(paused);
        }

        /// <summary>
        /// Refresh the current log view
        /// </summary>
        public void RefreshLog()
        {
            LogsViewModel.RefreshLog();
        }

        /// <summary>
        /// Load the full log file
        /// </summary>
        public void LoadFullLog()
        {
            LogsViewModel.LoadFullLog();
        }

        /// <summary>
        /// Switch to a different log file
        /// </summary>
        public void SwitchLogFile(string logFileName)
        {
            LogsViewModel.SwitchLogFile(logFileName);
        }

        /// <summary>
        /// Open the logs folder in file explorer
        /// </summary>
        public void OpenLogsFolder()
        {
            LogsViewModel.OpenLogsFolder();
        }

        /// <summary>
        /// Export logs to a user-selected location
        /// </summary>
        public void ExportLogs()
        {
            LogsViewModel.ExportLogs();
        }

        /// <summary>
        /// Notify the view model that the editor is initialized and ready for content.
        /// </summary>
        public void NotifyEditorReady()
        {
            // Signals that the embedded editor can now accept content; calls made before this
            // arrive at the view model just the same, since the bridge does not hold them back.
            LogsViewModel.OnEditorReady();
        }
    }
}
