/*
 * Hosts the log viewer tab: commands from the web page switch files, pause tailing, refresh, open
 * the logs folder or export logs, and a 500 ms timer pushes newly appended text as logs.content
 * events. A single LogFileReader starts on the App log and holds the read position shared by the
 * snapshot and tail paths. OnAppReady pushes the initial state and content before starting the
 * timer, and Dispose stops and detaches the timer before disposing the base frame.
 */
using Lornetec.CompareTool.WebFrameManagement;
using ElraVan.WebHost;
using Lornetec.WebFrame;
using System;
using System.Diagnostics;
using System.IO;
using System.Timers;
using Lornetec.CompareTool.SettingsUi.TroubleshootingSettings;
using Timer = System.Timers.Timer;

namespace Lornetec.CompareTool.LogsViewer;

/// <summary>
/// WebFrame for viewing log files in the desktop application.
/// Provides tail-like functionality with file switching capabilities.
/// </summary>
[SingletonTab]
public class LogsWebFrame : WebFrame<LogViewerTransport>
{
    private readonly LogsExporter _logsExporter;
    private readonly LogFileReader _logFileReader;
    private readonly Timer _tailTimer;
    private readonly object _disposeLock = new();
    /// <summary>
    /// Read from the timer's Elapsed handler, which System.Timers.Timer raises on a thread-pool
    /// thread.
    /// </summary>
    private volatile bool _isDisposed;
    private volatile bool _tailingPaused;

    public LogsWebFrame(WebFrameHostFactory factory, LogsExporter logsExporter) : base(factory)
    {
        Log.Info("LogsWebFrame created, initializing WebFrame");
        _logsExporter = logsExporter;
        _logFileReader = new LogFileReader(LogFileType.App);
        Host.OnCommand("logs.setTailingPaused", OnSetTailingPaused);
        Host.OnCommand("logs.switchFile", OnSwitchFile);
        Host.OnCommand("logs.openFolder", OnOpenFolder);
        Host.OnCommand("logs.export", OnExport);
        Host.OnCommand("logs.refresh", OnRefresh);

        // Only created here; it starts ticking in OnAppReady, once the page is ready to receive
        // events.
        _tailTimer = new Timer(500);
        _tailTimer.Elapsed += OnTailTimerElapsed;
    }

    public override string DisplayName => "Logs";

    /// <summary>
    /// Order matters: the snapshot read sets the reader's position to the current file end before
    /// the timer starts, so the first tail tick only sends text written after it.
    /// </summary>
    protected override void OnAppReady(object? sender, EventArgs e)
    {
        Log.Info("Log viewer app ready, pushing initial state");

        // Push available files
        Host.PushState("logs.availableFiles", LogFileInfo.GetAll());

        // Push current file
        Host.PushState("logs.currentFile", _logFileReader.CurrentLogType.ToString().ToLowerInvariant());

        // Push tailing pause state
        Host.PushState("logs.tailingPaused", false);

        // Send initial content
        SendContent(isInitialLoad: false);

        // Start the tail timer
        _tailTimer.Start();
    }

    private void OnTailTimerElapsed(object? sender, ElapsedEventArgs e)
    {
        // TryEnter does not wait: a tick that fires while an earlier tick still holds the lock is
        // skipped rather than queued, so ticks never overlap.
        if (!System.Threading.Monitor.TryEnter(_disposeLock))
        {
            return;
        }

        try
        {
            // Paused tailing leaves the read position untouched, so on resume the next tick sends
            // everything appended during the pause in one event.
            if (_isDisposed || !Host.IsReady || _tailingPaused)
            {
                return;
            }

            var newContent = _logFileReader.ReadNewContent();
            if (!string.IsNullOrEmpty(newContent))
            {
                SendContent(newContent, isInitialLoad: false);
            }
        }
        catch (Exception ex)
        {
            Log.Error("Error tailing log file", ex);
        }
        finally
        {
            System.Threading.Monitor.Exit(_disposeLock);
        }
    }

    private void SendContent(bool isInitialLoad)
    {
        var content = _logFileReader.ReadContent();
        SendContent(content, isInitialLoad);
    }

    private void SendContent(string content, bool isInitialLoad)
    {
        if (_isDisposed)
        {
            return;
        }

        // IsTruncated is set only when the caller marks the push as an initial load and the last
        // snapshot read was cut.
        Host.PushEvent("logs.content", new LogViewerTransport
        {
            Content = content,
            IsTruncated = isInitialLoad && _logFileReader.WasTruncated
        });
    }

    private void SendError(string message)
    {
        if (_isDisposed)
        {
            return;
        }

        Log.Error($"Log viewer error: {message}");
        Host.PushEvent("logs.error", new LogViewerErrorTransport { ErrorMessage = message });
    }

    private void OnSetTailingPaused(string? paused)
    {
        // bool.TryParse accepts "true" or "false" in any case; a null or other value changes
        // nothing and pushes no state.
        if (paused != null && bool.TryParse(paused, out var enabled))
        {
            _tailingPaused = enabled;
            Host.PushState("logs.tailingPaused", enabled);
        }
    }

    private void OnSwitchFile(string? logKey)
    {
        if (logKey == null)
        {
            return;
        }
        
        // Remove quotes if present (JSON string)
        var key = logKey.Trim('"');
        
        // Quotes are trimmed first because the key may arrive as a JSON string literal; an unknown
        // key leaves the current file unchanged and sends an error event.
        if (!_logFileReader.TrySetLogType(key))
        {
            SendError($"Unknown log file: {key}");
            return;
        }

        // The page's current file is updated only after the reader has switched, then a fresh
        // snapshot replaces the shown content.
        Host.PushState("logs.currentFile", key);
        SendContent(isInitialLoad: false);
    }
    
    private void OnOpenFolder(string message)
    {
        OpenFolderInner();
    }

    private void OpenFolderInner()
    {
        try
        {
            var folderPath = LogFilePaths.FolderPath;
            if (Directory.Exists(folderPath))
            {
                Process.Start("explorer.exe", folderPath);
            }
            else
            {
                SendError($"Logs folder not found: {folderPath}");
            }
        }
        catch (Exception ex)
        {
            Log.Error("Error opening logs folder", ex);
            SendError($"Failed to open logs folder: {ex.Message}");
        }
    }

    private void OnExport(string message)
    {
        OnExportInner();
    }
    
    private void OnExportInner()
    {
        try
        {
            _logsExporter.SaveLogsLocally();
        }
        catch (Exception ex)
        {
            Log.Error("Error exporting logs", ex);
            SendError($"Failed to export logs: {ex.Message}");
        }
    }

    private void OnRefresh(string message)
    {
        OnRefreshInner();
    }
    
    private void OnRefreshInner()
    {
        // Reset is followed by a snapshot read, which resends the tail-limited content and moves
        // the position back to the file end.
        _logFileReader.Reset();
        SendContent(isInitialLoad: false);
    }

    public override void Dispose()
    {
        GC.SuppressFinalize(this);

        if (_isDisposed)
        {
            return;
        }

        // Set before stopping the timer so a tick already running skips its push through
        // SendContent's check.
        _isDisposed = true;

        Log.Info("Disposing LogsWebFrame");

        _tailTimer.Stop();
        _tailTimer.Elapsed -= OnTailTimerElapsed;
        _tailTimer.Dispose();

        base.Dispose();
    }
}
