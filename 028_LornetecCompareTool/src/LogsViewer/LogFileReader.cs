/*
 * Reads one log file at a time from the logs folder, either as a tail-limited snapshot or as the
 * bytes appended since the previous read. Both paths share _lastReadPosition under _lock: a
 * snapshot read moves it to the file length, so a following ReadNewContent returns only what was
 * written afterwards. Switching the file type or calling Reset puts the position back to zero.
 * Files are opened with FileShare.ReadWrite so reading works while the logger keeps writing.
 */
using System;
using System.IO;
using log4net;

namespace Lornetec.CompareTool.LogsViewer;

/// <summary>
/// Reads log files and supports tail-like streaming functionality.
/// </summary>
public class LogFileReader
{
    /// <summary>
    /// Cap on a truncated snapshot: 6 MiB, that is 6,291,456 bytes.
    /// </summary>
    private const long MaxInitialReadBytes = 6 * 1024 * 1024;

    private static readonly ILog Log = LogManager.GetLogger(typeof(LogFileReader));
    private readonly object _lock = new();
    /// <summary>
    /// Byte offset in the current file up to which content has already been returned; guarded by
    /// _lock.
    /// </summary>
    private long _lastReadPosition;
    private LogFileType _currentLogType;

    public LogFileReader(LogFileType initialLogType)
    {
        _currentLogType = initialLogType;
    }

    /// <summary>
    /// Gets the current log file type being read.
    /// </summary>
    public LogFileType CurrentLogType => _currentLogType;

    /// <summary>
    /// Indicates if the last read was truncated due to file size.
    /// </summary>
    public bool WasTruncated { get; private set; }

    /// <summary>
    /// Switches to a different log file.
    /// </summary>
    public bool TrySetLogType(string logKey)
    {
        if (!LogFilePaths.TryParse(logKey, out var logType))
        {
            Log.Warn($"Unknown log file key: {logKey}");
            return false;
        }

        lock (_lock)
        {
            _currentLogType = logType;
            // Restarts from the beginning of the new file, since an offset into the old file has
            // no meaning there.
            _lastReadPosition = 0;
        }

        return true;
    }

    /// <summary>
    /// Resets the read position to start of file.
    /// </summary>
    public void Reset()
    {
        lock (_lock)
        {
            _lastReadPosition = 0;
        }
    }

    /// <summary>
    /// Reads the current log file content (last 6 MB).
    /// </summary>
    public string ReadContent()
    {
        return ReadContentInternal(truncate: true);
    }

    /// <summary>
    /// Reads the entire log file content without truncation.
    /// </summary>
    public string ReadFullContent()
    {
        return ReadContentInternal(truncate: false);
    }

    private string ReadContentInternal(bool truncate)
    {
        lock (_lock)
        {
            var filePath = LogFilePaths.GetFilePath(_currentLogType);
            try
            {
                var fileInfo = new FileInfo(filePath);
                if (!fileInfo.Exists || fileInfo.Length == 0)
                {
                    // A missing or zero-length file yields this placeholder text rather than an
                    // empty string.
                    return "Log file is empty";
                }

                using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                long startPosition = 0;

                if (truncate)
                {
                    // Example: a 10 MiB file gives maxReadSize 6 MiB and startPosition 4 MiB; a 2
                    // MiB file gives startPosition 0, so nothing is cut.
                    var maxReadSize = Math.Min(fileInfo.Length, MaxInitialReadBytes);
                    startPosition = Math.Max(0, fileInfo.Length - maxReadSize);
                    fileStream.Seek(startPosition, SeekOrigin.Begin);
                }

                using var reader = new StreamReader(fileStream);
                var content = reader.ReadToEnd();

                _lastReadPosition = fileInfo.Length;
                WasTruncated = truncate && startPosition > 0;

                if (WasTruncated)
                {
                    // Reports the size actually returned; for the 10 MiB example this is 6144 KB.
                    var kbRead = (fileInfo.Length - startPosition) / 1024;
                    content = $"... (showing last {kbRead}KB of log file)\n\n" + content;
                }

                return content;
            }
            catch (Exception ex)
            {
                Log.Error($"Error reading log file {_currentLogType}", ex);
                // Errors are logged and turned into text for display instead of propagating to the
                // caller.
                return $"Error reading log file: {ex.Message}";
            }
        }
    }

    /// <summary>
    /// Reads new content since the last read (for tailing).
    /// </summary>
    public string ReadNewContent()
    {
        lock (_lock)
        {
            try
            {
                var filePath = LogFilePaths.GetFilePath(_currentLogType);
                if (!File.Exists(filePath))
                {
                    return string.Empty;
                }

                var fileInfo = new FileInfo(filePath);
                // A file now shorter than the saved offset was rotated or cleared, so tailing
                // restarts from its start; e.g. offset 1500 and length 200 reads all 200 bytes.
                if (fileInfo.Length < _lastReadPosition)
                {
                    // File was truncated, reset
                    _lastReadPosition = 0;
                }

                // Nothing appended since the last read returns empty, which the timer caller
                // treats as no update.
                if (fileInfo.Length <= _lastReadPosition)
                {
                    return string.Empty;
                }

                using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                fileStream.Seek(_lastReadPosition, SeekOrigin.Begin);

                using var reader = new StreamReader(fileStream);
                var newContent = reader.ReadToEnd();
                _lastReadPosition = fileInfo.Length;

                return newContent;
            }
            catch (Exception ex)
            {
                Log.Error("Error reading new log content", ex);
                return string.Empty;
            }
        }
    }
}
