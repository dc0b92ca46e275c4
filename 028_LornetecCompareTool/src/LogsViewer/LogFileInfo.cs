/*
 * Describes the available log files as camel-case JSON objects: each LogFileType value becomes a
 * lowercase key and its file name, so App gives key "app" and name "app.log".
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.CompareTool.LogsViewer;

/// <summary>
/// Information about an available log file.
/// </summary>
[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class LogFileInfo
{
    public string Key { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;

    public static LogFileInfo FromLogFileType(LogFileType logType)
    {
        return new LogFileInfo
        {
            Key = logType.ToString().ToLowerInvariant(),
            Name = LogFilePaths.GetFileName(logType)
        };
    }

    public static LogFileInfo[] GetAll()
    {
        // Entries follow Enum.GetValues order, which is by underlying enum value.
        return Enum.GetValues<LogFileType>().Cast<LogFileType>().Select(FromLogFileType).ToArray();
    }
}
