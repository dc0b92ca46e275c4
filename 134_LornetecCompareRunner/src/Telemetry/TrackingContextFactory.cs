/*
 * Builds TrackingContext objects that turn a finished task's status and elapsed time into a
 * log4net logging record with string properties, numeric metrics and a readable message. Each
 * public factory passes the log and a local-function callback to TrackingContext. The callback
 * captures the factory's arguments, so their values are read when the context invokes it, not when
 * the context is created. All four factories share GetLoggerMessage, which picks the message
 * wording from the task status.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lornetec.CompareRunner.Messages;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;
using Log4NetDto = Lornetec.ExceptionHandling.LoggingDto;

namespace Lornetec.CompareRunner.Telemetry
{
    public static class TrackingContextFactory
    {
        /// <summary>
        /// The event name is always UploadedFilesMetadataExtracted, whatever step is being timed. A
        /// null comparisonId is tolerated, but compareSelectorSessionId is dereferenced unchecked,
        /// so it must be non-null by the time the callback runs.
        /// </summary>
        public static TrackingContext ForDocumentPreparationStart(ILog log, ComparisonId comparisonId, CompareSelectorSessionId compareSelectorSessionId)
        {
            var trackingContext = new TrackingContext(
                log,
                (status, timeSpan) => GetLoggingDto(status, timeSpan));
            return trackingContext;

            Log4NetDto GetLoggingDto(TaskStatus status, TimeSpan timeSpan)
            {
                var properties = new Dictionary<string, string>
                {
                    { "Event.TaskStatus", status.ToString() },
                    { "Identifier", comparisonId?.Value ?? "Null" },
                    { "Event.CompareSelectorSession", compareSelectorSessionId.Value }
                };

                var metrics = new Dictionary<string, double>
                {
                    { "Event.ExecutionTime", timeSpan.TotalSeconds }
                };

                // When comparisonId is null, string interpolation renders it as empty, giving a
                // message that starts with "()".
                var message = GetLoggerMessage(comparisonId, StatisticsEventName.UploadedFilesMetadataExtracted.ToString(), status, timeSpan);
                return new Log4NetDto(StatisticsEventName.UploadedFilesMetadataExtracted.ToString(), properties, metrics, message);
            }
        }

        /// <summary>
        /// Builds the same properties and metrics as the document-preparation factory, but the
        /// caller's eventName is used both as the record name and as the group name in the message.
        /// </summary>
        public static TrackingContext ForPreparationStep(ILog log, ComparisonId comparisonId, CompareSelectorSessionId compareSelectorSessionId, StatisticsEventName eventName)
        {
            var trackingContext = new TrackingContext(
                log,
                (status, timeSpan) => GetLoggingDto(status, timeSpan));
            return trackingContext;

            Log4NetDto GetLoggingDto(TaskStatus status, TimeSpan timeSpan)
            {
                var properties = new Dictionary<string, string>
                {
                    { "Event.TaskStatus", status.ToString() },
                    { "Identifier", comparisonId?.Value ?? "Null" },
                    { "Event.CompareSelectorSession", compareSelectorSessionId.Value }
                };

                var metrics = new Dictionary<string, double>
                {
                    { "Event.ExecutionTime", timeSpan.TotalSeconds }
                };

                var message = GetLoggerMessage(comparisonId, eventName.ToString(), status, timeSpan);
                return new Log4NetDto(eventName.ToString(), properties, metrics, message);
            }
        }

        /// <summary>
        /// Builds a record for queued-job start, adding file types, output type, OCR option and
        /// file sizes. Every launchContext member used here is dereferenced without null checks.
        /// </summary>
        public static TrackingContext ForComparisonStart(ILog log, ComparisonLaunchContext launchContext)
        {
            var trackingContext = new TrackingContext(
                log,
                (status, timeSpan) => GetLoggingDto(status, timeSpan));
            
            return trackingContext;

            Log4NetDto GetLoggingDto(TaskStatus status, TimeSpan timeSpan)
            {
                var properties = new Dictionary<string, string>
                {
                    { "Event.TaskStatus", status.ToString() },
                    { "Event.LeftFileType", launchContext.Left.FilePath.Extension.ToString() },
                    { "Event.RightFileType", launchContext.Right.FilePath.Extension.ToString() },
                    { "Event.Output", launchContext.OutputType.ToString() },
                    { "Identifier", launchContext.Id.Value },
                    { "Event.CompareSelectorSession", launchContext.CompareSelectorSessionId.Value },
                    { "Event.Ocr", launchContext.OcrOption.ToString() }
                };

                // Sizes come from each side's metadata under MetadataKey.FileSize and are treated
                // as byte counts by the conversion below.
                var leftSize = launchContext.Left.Metadata.GetValueOrDefault(MetadataKey.FileSize).ToDouble();
                var rightSize = launchContext.Right.Metadata.GetValueOrDefault(MetadataKey.FileSize).ToDouble();

                // Converts bytes to kilobytes rounded to two decimals, for example 1000 bytes
                // gives 0.9765625, which rounds to 0.98.
                var leftSizeKb = Math.Round(leftSize / 1024, 2);
                var rightSizeKb = Math.Round(rightSize / 1024, 2);
                
                var metrics = new Dictionary<string, double>
                {
                    { "Event.ExecutionTime", timeSpan.TotalSeconds },
                    { "Event.LeftFileSize", leftSizeKb },
                    { "Event.RightFileSize", rightSizeKb }
                };

                // The group name in the message is the output type, while the record name below is
                // CompareQueueJobStarted, so message and event name differ.
                var message = GetLoggerMessage
                    (launchContext.Id, launchContext.OutputType.ToString(), status, timeSpan);

                return new Log4NetDto(StatisticsEventName.CompareQueueJobStarted.ToString(), properties, metrics, message);
            }
        }

        /// <summary>
        /// Gives a lighter per-task record than ForComparisonStart: it includes file types and
        /// execution time but no sizes, output type or OCR option, and it is named by the caller's
        /// eventName.
        /// </summary>
        public static TrackingContext ForComparisonTask(ILog log, ComparisonLaunchContext launchContext, StatisticsEventName eventName)
        {
            var trackingContext = new TrackingContext(
                log,
                (status, timeSpan) => GetLoggingDto(status, timeSpan));
            
            return trackingContext;

            Log4NetDto GetLoggingDto(TaskStatus status, TimeSpan timeSpan)
            {
                var properties = new Dictionary<string, string>
                {
                    { "Event.TaskStatus", status.ToString() },
                    { "Identifier", launchContext.Id.Value },
                    { "Event.CompareSelectorSession", launchContext.CompareSelectorSessionId.Value },
                    { "Event.LeftFileType", launchContext.Left.FilePath.Extension.ToString() },
                    { "Event.RightFileType", launchContext.Right.FilePath.Extension.ToString() }
                };

                var metrics = new Dictionary<string, double>
                {
                    { "Event.ExecutionTime", timeSpan.TotalSeconds }
                };

                var message = GetLoggerMessage(launchContext.Id, eventName.ToString(), status, timeSpan);
                return new Log4NetDto(eventName.ToString(), properties, metrics, message);
            }
        }

        /// <summary>
        /// Formats the message by task status. For example, RanToCompletion after 2.5 seconds gives
        /// "(id) It took 2.5 seconds to complete X comparison.". The Canceled text includes the
        /// seconds without a unit, Faulted omits the time, and any other status, such as Running,
        /// falls to the last arm, which names the status.
        /// </summary>
        private static string GetLoggerMessage(ContextId comparisonId, string groupName, TaskStatus status, TimeSpan timeSpan)
            => status switch
            {
                TaskStatus.RanToCompletion => $"({comparisonId}) It took {timeSpan.TotalSeconds} seconds to complete {groupName} comparison.",
                TaskStatus.Canceled => $"({comparisonId}) {groupName} was cancelled after {timeSpan.TotalSeconds}",
                TaskStatus.Faulted => $"({comparisonId}) {groupName} hit an unhandled exception",
                _ => $"({comparisonId}) {groupName} finished with unexpected task status: {status}"
            };
    }
}
