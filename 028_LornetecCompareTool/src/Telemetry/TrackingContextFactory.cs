/*
 * Builds TrackingContext objects for telemetry around comparison work. Each factory method passes
 * the logger plus a callback that receives a task status and an elapsed time. The callback
 * collects string properties (status, comparison identifier, session, and for comparisons the file
 * types and options) and numeric properties (execution time, and for comparison start the two file
 * sizes). It then packs them with an event name and a readable message into a LoggingDto. The
 * message text comes from GetMessageByStatus, which every callback shares.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.CompareTool.Telemetry;

public static class TrackingContextFactory
{
    /// <summary>
    /// A null id is recorded as the literal "Null" under Identifier, while the interpolated message
    /// shows empty parentheses for it.
    /// </summary>
    public static TrackingContext ForDocumentPreparationStart(ILog log, ComparisonId? comparisonId, CompareSelectorSessionId compareSelectorSessionId) =>
        new(log, (status, timeSpan) =>
        {
            var dictionary = new Dictionary<string, string>()
            {
                { "Event.TaskStatus", status.ToString() },
                { "Identifier", comparisonId?.Value ?? "Null" },
                { "Event.CompareSelectorSession", compareSelectorSessionId.Value },
            };

            var doubleDictionary = new Dictionary<string, double>
            {
                { "Event.ExecutionTime", timeSpan.TotalSeconds }
            };

            var message = GetMessageByStatus(comparisonId, StatisticsEventName.StartPreparation.ToString(), status, timeSpan);

            return new LoggingDto(StatisticsEventName.StartPreparation.ToString(), dictionary, doubleDictionary, message);
        });

    /// <summary>
    /// Same shape as ForDocumentPreparationStart, but both the DTO and the message use the caller's
    /// eventName instead of StartPreparation.
    /// </summary>
    public static TrackingContext ForPreparationStep(ILog log, ComparisonId comparisonId, CompareSelectorSessionId compareSelectorSessionId, StatisticsEventName eventName) =>
        new(log, (status, timeSpan) =>
        {
            var dictionary = new Dictionary<string, string>
            {
                { "Event.TaskStatus", status.ToString() },
                { "Identifier", comparisonId?.Value ?? "Null" },
                { "Event.CompareSelectorSession", compareSelectorSessionId.Value },
            };

            var doubleDictionary = new Dictionary<string, double>
            {
                { "Event.ExecutionTime", timeSpan.TotalSeconds }
            };

            var message = GetMessageByStatus(comparisonId, eventName.ToString(), status, timeSpan);

            return new LoggingDto(eventName.ToString(), dictionary, doubleDictionary, message);
        });


    /// <summary>
    /// Records the overall comparison action. The message names the output type rather than an
    /// event name, and the DTO is always filed as CompareAction.
    /// </summary>
    public static TrackingContext ForComparisonStart(ILog log, PreprocessedComparisonContext context) =>
        new(log, (status, timeSpan) =>
        {
            var dictionary = new Dictionary<string, string>
            {
                { "Event.TaskStatus", status.ToString() },
                { "Event.LeftFileType", context.LeftInput.OriginalFileName.Extension.ToString() },
                { "Event.RightFileType", context.RightInput.OriginalFileName.Extension.ToString() },
                { "Event.Output", context.OutputType.ToString() },
                { "Identifier", context.Id.Value },
                { "Event.CompareSelectorSession", context.CompareSelectorSessionId.Value },
                { "Event.Ocr", context.OcrOption.ToString() }
            };
                
            // The PrecomputedRevision key is added only when the context has no input files;
            // otherwise it is absent rather than set to false.
            if (!context.HasInputFiles())
            {
                dictionary["Event.PrecomputedRevision"] = Boolean.TrueString;
            }

            double leftFileSizeBytes = context.Left.Metadata.ValueOrDefault(MetadataKey.FileSize).ToDouble(0d);
            double rightFileSizeBytes = context.Right.Metadata.ValueOrDefault(MetadataKey.FileSize).ToDouble(0d);

            // Each size is divided by 1024 and rounded to two places, e.g. 1536000 gives 1500 and
            // 1000 gives 0.98.
            double leftFileSizeMb = Math.Round(leftFileSizeBytes / 1024f, 2);
            double rightFileSizeMb = Math.Round(rightFileSizeBytes / 1024f, 2);

            var doubleDictionary = new Dictionary<string, double>
            {
                { "Event.ExecutionTime", timeSpan.TotalSeconds },
                { "Event.LeftFileSize", leftFileSizeMb },
                { "Event.RightFileSize", rightFileSizeMb }
            };

            var message = GetMessageByStatus(context.Id, context.OutputType.ToString(), status, timeSpan);

            return new LoggingDto(StatisticsEventName.CompareAction.ToString(), dictionary, doubleDictionary, message);
        });

    /// <summary>
    /// Per-task variant of ForComparisonStart: keeps the file types and the PrecomputedRevision
    /// flag, drops output, OCR and size data, and reports under the caller's eventName.
    /// </summary>
    public static TrackingContext ForComparisonTask(ILog log, PreprocessedComparisonContext context, StatisticsEventName eventName) =>
        new(log, (status, timeSpan) =>
        {
            var dictionary = new Dictionary<string, string>
            {
                { "Event.TaskStatus", status.ToString() },
                { "Identifier", context.Id.Value },
                { "Event.CompareSelectorSession", context.CompareSelectorSessionId.Value },
                { "Event.LeftFileType", context.LeftInput.OriginalFileName.Extension.ToString() },
                { "Event.RightFileType", context.RightInput.OriginalFileName.Extension.ToString() },
            };

            if (!context.HasInputFiles())
            {
                dictionary["Event.PrecomputedRevision"] = Boolean.TrueString;
            }

            var doubleDictionary = new Dictionary<string, double>
            {
                { "Event.ExecutionTime", timeSpan.TotalSeconds }
            };

            var message = GetMessageByStatus(context.Id, eventName.ToString(), status, timeSpan);

            return new LoggingDto(eventName.ToString(), dictionary, doubleDictionary, message);
        });

    /// <summary>
    /// Only the RanToCompletion and Canceled messages include the seconds. For example, Canceled
    /// after 2.5 s gives "(id) X was cancelled after 2.5". Any status other than the three named
    /// ones gets the unexpected-status text.
    /// </summary>
    private static string GetMessageByStatus(ContextId? comparisonId, string eventName, TaskStatus status, TimeSpan timeSpan)
        => status switch
        {
            TaskStatus.RanToCompletion =>
                $"({comparisonId}) It took {timeSpan.TotalSeconds} seconds to complete {eventName} comparison.",
            TaskStatus.Canceled => $"({comparisonId}) {eventName} was cancelled after {timeSpan.TotalSeconds}",
            TaskStatus.Faulted => $"({comparisonId}) {eventName} hit an unhandled exception",
            _ => $"({comparisonId}) {eventName} finished with unexpected task status: {status}"
        };
}
