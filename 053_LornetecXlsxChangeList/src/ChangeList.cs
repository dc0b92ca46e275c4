/*
 * Turns a recorded event registry into a JSON change list file on disk. The path-returning Build
 * switches on the registry type. For an EventRegistry it gets a temp file named
 * excel_changeList.json and has the other Build fill it. A NoOpEventRegistry yields null, and any
 * other type throws. The filling Build aggregates events, maps them with the markup settings to a
 * DTO, serializes it and writes the file.
 */
using System;
using System.Diagnostics;
using Lornetec.Docx.Common.Settings;
using Lornetec.Xlsx.ChangeList.Serializers;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using System.IO;
using Lornetec.Xlsx.ChangeList;

namespace Lornetec.Xlsx.ChangeList
{
    public static class ChangeList
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ChangeList));

        public static void Build(EventRegistry eventLog, ExcelRedlineMarkupSettings settings, FilePath outputPath)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            // Aggregation runs before the DTO is built, so the JSON holds post-processed events
            // rather than the raw log.
            var postprocessLog = Postprocessing.Run(eventLog);

            Log.Debug($"Preprocessing changes: {stopwatch.ElapsedMilliseconds}");

            var dto = JsonSerializer.ToDto(postprocessLog, settings);

            var result = dto.ToJson();
            File.WriteAllText(outputPath, result);

            // The stopwatch is never reset, so this figure is cumulative and includes the
            // preprocessing time logged above.
            Log.Debug($"Saving changelog: {stopwatch.ElapsedMilliseconds}");
        }

        public static string Build(ITempFileFactory tempFileFactory, IEventRegistry eventLog, ExcelRedlineMarkupSettings settings)
        {
            switch (eventLog)
            {
                case EventRegistry eventRegistry:
                    var changelistPath = tempFileFactory.FromFileName("excel_changeList.json").FilePath;
                    Build(eventRegistry, settings, changelistPath);
                    return changelistPath;
                case NoOpEventRegistry _:
                    // Callers must handle null, meaning no change list was produced.
                    return null;
                default:
                    throw new ArgumentOutOfRangeException(nameof(eventLog), $"Unexpected registry type {eventLog.GetType().Name}");
            }
        }
    }
}
