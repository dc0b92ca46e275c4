/*
 * Builds the reply sent back when a comparison finishes, either successfully or with a classified
 * error, and turns it into a Celery task payload. Static factories copy the routing fields from
 * the originating CompareMessage and attach either completion metrics or an error kind with a
 * dictionary of error data. ToCeleryTaskReply then picks the success or failure keyword arguments
 * based on Failed. Failure data is split so that the "error_details" entry travels separately from
 * the rest of the error information. The entry assembly's file version is read once and cached in
 * a static field that every instance shares.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Data;
using System.Dynamic;
using Lornetec.AMQP.Consumers.RPC;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Newtonsoft.Json;

namespace Lornetec.CompareMessaging.Messages
{
    public class ComparisonCompleteMessage
    {
        /// <summary>
        /// Cached on the first successful reply through ??=; later replies in the same process
        /// reuse it instead of reading the assembly file again.
        /// </summary>
        private static string? _serverVersion;

        public string AccountIdentifier { get; set; }
        public string Identifier { get; set; }
        public string CeleryReplyTask { get; set; }
        public bool Failed { get; set; }
        public bool ForcedNoRetry { get; set; }
        public string SharePointServerName { get; set; }
        public ComparisonTimingData TimingData { get; set; }
        /// <summary>
        /// Get-only, so only the private constructor sets it; instances made by the parameterless
        /// constructor or by the redline factory keep it null.
        /// </summary>
        public ComparisonCompletionMetrics ComparisonCompletionMetrics { get; }
        public ComparisonOutputMode OutputMode { get; set; }

        //only correctly populated if Failed is true
        public ComparisonErrorKind? ErrorKind { get; set; }

        //only correctly populated if Failed is true
        public Dictionary<string, object> ErrorData { get; set; }

        public ComparisonCompleteMessage()
        {
        }

        /// <summary>
        /// Private, so the static factories are the only way to build a populated message; Failed
        /// is derived from whether an error kind was passed rather than taken as its own argument.
        /// </summary>
        ComparisonCompleteMessage(
            string accountIdentifier,
            string identifier,
            string celeryReplyTask,
            string sharePointServerName,
            ComparisonTimingData timingData,
            ComparisonCompletionMetrics? comparisonCompletionMetrics = null,
            ComparisonErrorKind? errorKind = null,
            Dictionary<string, object>? errorData = null,
            bool forcedNoRetry = false)
        {
            AccountIdentifier = accountIdentifier;
            Identifier = identifier;
            CeleryReplyTask = celeryReplyTask;
            // For example, ComparisonSucceeded passes no error kind, so Failed is false; every
            // ComparisonFailed path passes a kind, so Failed is true.
            Failed = errorKind.HasValue;
            SharePointServerName = sharePointServerName;
            TimingData = timingData;
            ComparisonCompletionMetrics = comparisonCompletionMetrics;
            ErrorKind = errorKind;
            ErrorData = errorData;
            ForcedNoRetry = forcedNoRetry;

            // Checked after every assignment, so a CompareMessage missing any of the three routing
            // strings fails here rather than later, when the Celery reply is built.
            Assert.That(
                AccountIdentifier != null && 
                Identifier != null &&
                CeleryReplyTask != null);
        }

        public override string ToString()
        {
            if (!Failed)
            {
                return $@"ComparisonCompleteMessage(accountIdentifier: ""{AccountIdentifier}"", identifier: ""{Identifier}"", failed: false)";
            }

            return $@"ComparisonCompleteMessage(accountIdentifier: ""{AccountIdentifier}"", identifier: ""{Identifier}"", failed: true, errorKind: {ErrorKind}, {(ErrorData == null ? "" : $@"errorInformation: {ErrorData.ToJson()}, ")}"")";
        }

        static string CompareServerName => Environment.MachineName;

        public Reply ToCeleryTaskReply()
        {
            // A new GUID is generated on each call, so calling this twice on one message yields
            // two payloads with different ids. The positional args are always the account and the
            // identifier; only kwargs depends on Failed.
            var args = new Dictionary<string, object>
            {
                {"id", Guid.NewGuid().ToString()},
                {"task", CeleryReplyTask},
                {"args", new[] { AccountIdentifier, Identifier }},
                {"kwargs", Failed ? CeleryFailedKwargs() : CelerySuccessfulKwargs() },
            };

            return Reply.ErrorRawJSON(args);
        }

        Dictionary<string, object> CeleryFailedKwargs()
        {
            // The removal below acts on what Copy returns, not on ErrorData itself, and
            // "error_details" is read from ErrorData afterwards. For example, ErrorData {url: u,
            // error_details: m} produces error_information {url: u} and error_details m. If there
            // is no ErrorData, both are empty or null.
            var errorData = ErrorData != null
                ? ErrorData.Copy()
                : new Dictionary<string, object>();
            errorData.Remove("error_details");

            return new Dictionary<string, object>
            {
                {"failed", true},
                {"error_kind", ErrorKind},
                {"error_information", errorData},
                {"error_details", ErrorData != null && ErrorData.TryGetValue("error_details", out var details) ? details : null}
            };
        }

        Dictionary<string, object> CelerySuccessfulKwargs()
        {
            // TimingData is dereferenced without a null check, so a successful reply requires
            // timing data. Metric entries use ?. and become null when no metrics were attached, as
            // with ComparisonSucceededWithRedline.
            var celeryKwargs = new Dictionary<string, object>
            {
                {"sharepoint_server_name", SharePointServerName},
                {"compare_server_name", CompareServerName},
                {"compare_server_version", _serverVersion ??= ServerVersion()},
                {"timing", TimingData.ToCeleryData()},
                {"left_page_count", ComparisonCompletionMetrics?.LeftPageCount},
                {"right_page_count", ComparisonCompletionMetrics?.RightPageCount},
                {"left_original_document_size", ComparisonCompletionMetrics?.LeftOriginalDocumentSize},
                {"right_original_document_size", ComparisonCompletionMetrics?.RightOriginalDocumentSize},
                {"left_highlighted_document_size", ComparisonCompletionMetrics?.LeftHighlightedDocumentSize},
                {"right_highlighted_document_size", ComparisonCompletionMetrics?.RightHighlightedDocumentSize}
            };

            // Only RedlineMarkdown adds the key; for Standard the payload carries no output_mode
            // entry at all.
            if (OutputMode == ComparisonOutputMode.RedlineMarkdown)
            {
                celeryKwargs.Add("output_mode", OutputMode);
            }

            return celeryKwargs;
        }

        static string ServerVersion()
        {
            // AssertNotNull guards the case where there is no entry assembly; the value returned
            // is the file version of that assembly's file on disk.
            var compareAssembly = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().AssertNotNull().Location);
            return compareAssembly.FileVersion;
        }

        public static ComparisonCompleteMessage
            ComparisonSucceeded(
                CompareMessage message,
                ComparisonCompletionMetrics completionMetrics) =>
            new ComparisonCompleteMessage(
                message.AccountIdentifier,
                message.Identifier,
                message.CeleryReplyTask,
                message.SharePointServerName,
                message.TimingData,
                comparisonCompletionMetrics: completionMetrics
            );

        /// <summary>
        /// OutputMode is set by an object initializer after the constructor runs, and no metrics
        /// are passed, so every metric field in the success kwargs is null.
        /// </summary>
        public static ComparisonCompleteMessage
            ComparisonSucceededWithRedline(
                CompareMessage message,
                ComparisonOutputMode outputMode = ComparisonOutputMode.Standard) =>
            new ComparisonCompleteMessage(
                message.AccountIdentifier,
                message.Identifier,
                message.CeleryReplyTask,
                message.SharePointServerName,
                message.TimingData)
                {OutputMode = outputMode};

        /// <summary>
        /// Passes null metrics; the non-null kind is what makes Failed true and routes
        /// ToCeleryTaskReply to the failure kwargs.
        /// </summary>
        static ComparisonCompleteMessage ComparisonFailed(
            CompareMessage c,
            ComparisonErrorKind kind,
            Dictionary<string, object> errorData) =>
            new ComparisonCompleteMessage(
                c.AccountIdentifier,
                c.Identifier,
                c.CeleryReplyTask,
                c.SharePointServerName,
                c.TimingData,
                null,
                errorKind: kind,
                errorData: errorData);

        public static ComparisonCompleteMessage
            ComparisonFailedUnknownError(CompareMessage message, string errorMsg) =>
            ComparisonFailed(
                message,
                ComparisonErrorKind.UnknownError,
                ErrorDetails(errorMsg));

        /// <summary>
        /// Uses the "error_details" key that CeleryFailedKwargs lifts out into its own top-level
        /// kwarg.
        /// </summary>
        static Dictionary<string, object> ErrorDetails(string errorMsg) =>
            new Dictionary<string, object>
            {
                {"error_details", errorMsg},
            };

        public static ComparisonCompleteMessage
            ComparisonFailedRetriesExceeded(CompareMessage message, string errorMsg) =>
            ComparisonFailed(
                message,
                ComparisonErrorKind.RetriesExceeded,
                ErrorDetails(errorMsg));

        public static ComparisonCompleteMessage
            ComparisonFailedWrongPassword(
                CompareMessage message,
                Side side,
                string errorMsg)
        {
            // Any side other than Left maps to the right-hand error kind; the same two-way choice
            // is repeated in each side-specific factory below.
            var kind = side == Side.Left
                ? ComparisonErrorKind.LeftFileWrongPass
                : ComparisonErrorKind.RightFileWrongPass;
            return ComparisonFailed(message, kind, ErrorDetails(errorMsg));
        }

        public static ComparisonCompleteMessage
            ComparisonFailedInvalidUrl(CompareMessage message, Side side, string url, string errorMsg)
        {
            ComparisonErrorKind kind = side == Side.Left
                ? ComparisonErrorKind.InvalidLeftURL
                : ComparisonErrorKind.InvalidRightURL;
            return ComparisonFailed(
                message,
                kind,
                new Dictionary<string, object>
                {
                    {"url", url},
                    {"error_details", errorMsg},
                });
        }

        static List<Dictionary<string, object>> GetDownloadAttemptSummary(
            IEnumerable<WebException> webExceptions)
        {
            // Produces one dictionary per exception. network_error is left null for Success and
            // UnknownError statuses. Headers are gathered only when the response reports that it
            // supports them. Each dictionary then goes through WithoutNullValues.
            return webExceptions
                .Select(
                    ex => new Dictionary<string, object>
                    {
                        {"message", ex.Message},
                        {
                            "network_error",
                            ex.Status == WebExceptionStatus.Success || ex.Status == WebExceptionStatus.UnknownError
                                ? null
                                : (object) ex.Status.ToString()
                        },
                        {
                            "response",
                            ex.Response == null
                                ? null
                                : new Dictionary<string, object?>
                                {
                                    {"response_url", ex.Response.ResponseUri?.ToString()},
                                    {
                                        "headers",
                                        ex.Response.SupportsHeaders
                                            ? ex.Response.Headers.AllKeys.ToDictionary(key => key, key => (object) ex.Response.Headers[key])
                                            : null
                                    },
                                    {
                                        "body",
                                        ex.GetResponseBody()
                                    }
                                }
                        }
                    })
                .Select(d => d.AssertNotNull().WithoutNullValues())
                .ToList();
        }

        public static ComparisonCompleteMessage
            ComparisonFailedUnableToDownloadFileFromUrl(
                CompareMessage message,
                Side side,
                string url,
                IEnumerable<WebException> webExceptions,
                string errorMsg)
        {
            ComparisonErrorKind kind = side == Side.Left
                ? ComparisonErrorKind.UnableToDownloadLeftFileFromURL
                : ComparisonErrorKind.UnableToDownloadRightFileFromURL;
            // The attempt summary is built eagerly here, so every WebException in the sequence is
            // enumerated when the message is created.
            return ComparisonFailed(
                message,
                kind,
                new Dictionary<string, object>
                {
                    {"url", url},
                    {"download_attempts", GetDownloadAttemptSummary(webExceptions)},
                    {"error_details", errorMsg},
                });
        }

        public static ComparisonCompleteMessage
            ComparisonFailedFileTooLarge(
                CompareMessage message,
                Side side,
                string url,
                long fileSizeLimit,
                long? fileSize,
                string errorMsg)
        {
            var kind = side == Side.Left
                ? ComparisonErrorKind.LeftFileTooLarge
                : ComparisonErrorKind.RightFileTooLarge;
            // fileSize is nullable, so file_size can hold null when the caller has no size; the
            // limit is always present.
            return ComparisonFailed(
                message,
                kind,
                new Dictionary<string, object>
                {
                    {"url", url},
                    {"file_size_limit", fileSizeLimit},
                    {"file_size", fileSize},
                    {"error_details", errorMsg},
                });
        }

        public static ComparisonCompleteMessage
            ComparisonFailedUnableToReadFile(CompareMessage message, Side side, string errorMsg)
        {
            var kind = side == Side.Left
                ? ComparisonErrorKind.UnableToReadLeftFile
                : ComparisonErrorKind.UnableToReadRightFile;
            return ComparisonFailed(message, kind, ErrorDetails(errorMsg));
        }

        /// <summary>
        /// Unlike the string overload, the caller's dictionary is stored as-is; only an
        /// "error_details" key in it reaches the separate error_details kwarg, and everything else
        /// ends up in error_information.
        /// </summary>
        public static ComparisonCompleteMessage
            ComparisonFailedUnableToReadFile(CompareMessage message, Side side, Dictionary<string, object> errorDetails)
        {
            var kind = side == Side.Left
                ? ComparisonErrorKind.UnableToReadLeftFile
                : ComparisonErrorKind.UnableToReadRightFile;
            return ComparisonFailed(message, kind, errorDetails);
        }

        public static ComparisonCompleteMessage
            ComparisonFailedFileTooLong(
                CompareMessage message,
                Side side,
                int pageLimit,
                int pages,
                string errorMsg)
        {
            var kind = side == Side.Left
                ? ComparisonErrorKind.LeftFileTooLong
                : ComparisonErrorKind.RightFileTooLong;
            return ComparisonFailed(
                message,
                kind,
                new Dictionary<string, object>
                {
                    {"page_limit", pageLimit},
                    {"pages", pages},
                    {"error_details", errorMsg},
                });
        }

        /// <summary>
        /// The timeout text is stored under "error_details" with no other error data, so
        /// error_information is empty in the reply.
        /// </summary>
        public static ComparisonCompleteMessage
            ComparisonFailedComparisonTimedOut(CompareMessage message, string details) =>
            ComparisonFailed(
                message,
                ComparisonErrorKind.ComparisonTimedOut,
                ErrorDetails(details));
    }
}
