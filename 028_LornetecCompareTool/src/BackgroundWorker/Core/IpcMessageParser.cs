/*
 * Turns a raw IPC string into a typed IpcMessage by trying its formats in a fixed order. The order
 * is: the HTML command prefix, the QUERY: JSON prefix, a URL with a host and query parameters,
 * other "lornetec:" text, blank input, project files, the "-run;" form, semicolon-separated
 * arguments, a path-like string, and finally a single argument. Each earlier check claims its
 * message before the looser ones below can see it, so reordering changes how the same text is
 * read. The JSON-based readers share small helpers that take values from a string-to-object
 * dictionary and accept Newtonsoft or System.Text.Json value shapes.
 */
using Lornetec.Json;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;
using Lornetec.CompareTool.DotLornetec;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Text;
using System.Collections.Specialized;
using System.Globalization;
using System.Text.Json;

namespace Lornetec.CompareTool.BackgroundWorker.Core;

internal static class IpcMessageParser
{
    private static readonly ILog log = LogManager.GetLogger(typeof(IpcMessageParser));

    public static IpcMessage Parse(string message, bool probeNetworkPaths = false)
    {
        // Only the first 70 characters of the redacted text are logged; the full length is logged
        // separately.
        log.Debug("Parsing IPC message: " + LinkRedaction.ForLog(message).Truncate(70));
        log.Debug($"Full message length: {message.Length}");
        
        // Large messages only get an extra log line; they go through the same checks as any other
        // message.
        if (message.Length > 60_000)
        {
            log.Debug("Large message detected - using specialized parsing");
        }
        
        if (TryParseHtmlMessage(message, out var htmlMessage))
            return htmlMessage;
            
        // Check for query messages first (before document versions to avoid conflicts)
        if (TryParseQueryMessage(message, out var queryMessage))
            return queryMessage;
        
        // The host chooses the handler in ParseUrlMessage; the full message text is passed along
        // but not used there.
        if (QueryStringParser.TryParseUrlComponents(message, out var urlHost, out var queryParams))
        {
            log.Debug($"Large URL parsed manually. Host: {urlHost}, Query params: {queryParams.Count}");
            return ParseUrlMessage(urlHost, queryParams, message, probeNetworkPaths);
        }

        // A "lornetec:" message that was not handled as HTML or as a URL maps to Empty rather than
        // being read as a file path.
        if (message.StartsWith("lornetec:", StringComparison.OrdinalIgnoreCase))
        {
            return ParseEmptyMessage();
        }

        // Whitespace-only input also maps to Empty, so it never reaches the path or argument
        // parsers.
        if (string.IsNullOrWhiteSpace(message))
        {
            return ParseEmptyMessage();
        }
        
        // Checked before the semicolon and path rules, so a project file is never read as a plain
        // single path.
        if (LornetecProjectExtensionHelper.IsLornetecProjectFile(message))
        {
            return ParseLornetecProjectFile(message);
        }

        if (message.StartsWith("-run;", StringComparison.Ordinal))
        {
            // "-run;C:\a.docx" becomes a single path with run set. "-run;a;b" and "-run;" both
            // fall through to argument splitting, giving ["-run","a","b"] and ["-run",""].
            var after = message.Substring("-run;".Length);
            // Treat as a single file path only if it is not blank and there are no further semicolons
            if (!string.IsNullOrWhiteSpace(after) && !after.Contains(';'))
                return ParseSingleFilePathMessage(after, run: true);

            return ParseDelimitedArgumentsMessage(message);
        }
        
        // Any semicolon makes the whole message an argument list, even if it could also be read as
        // a path.
        if (message.Contains(';'))
            return ParseDelimitedArgumentsMessage(message);

        if (IsLikelyPath(message))
            return ParseSingleFilePathMessage(message);
        
        // Text with no separators and no path characters, such as "-help" or "report.docx", ends
        // up as a one-element argument list.
        return ParseDelimitedArgumentsMessage(message);
    }

    private static IpcMessage ParseUrlMessage(string host, NameValueCollection queryParams, string fullUrl, bool probeNetworkPaths)
    {
        // Hosts are matched exactly and case-sensitively. An unknown host gives Empty instead of
        // falling through to the path or argument rules.
        var result = host switch
        {
            "oneclick"       => UrlMessageParser.ParseOneClickCompare(queryParams, probeNetworkPaths),
            "addincompare"   => UrlMessageParser.ParseLegacyAddIn(queryParams),
            "vstoaddincompare"=> UrlMessageParser.ParseVstoAddIn(queryParams, probeNetworkPaths),
            "compareversions"=> UrlMessageParser.ParseVersionCompare(queryParams, probeNetworkPaths),
            "compare"        => UrlMessageParser.ParseCompare(queryParams, probeNetworkPaths),
            "openredline"    => UrlMessageParser.ParseOpenRedline(queryParams),
            "compareemail"   => UrlMessageParser.ParseCompareEmail(queryParams),
            "silent"         => new IpcMessage.Silent(),
            _                => ParseEmptyMessage()
        };
        
        log.Debug($"Parsed URL with host '{host}' -> {result.GetType().Name}");
        return result;
    }

    // --- HTML Message Parsing ---
    
    private static bool TryParseHtmlMessage(string message, [NotNullWhen(true)] out IpcMessage? htmlMessage)
    {
        htmlMessage = null;

        const string htmlPrefix = "lornetec://html/";
        if (!message.StartsWith(htmlPrefix, StringComparison.Ordinal))
        {
            return false;
        }

        var queryIndex = message.IndexOf('?');
        Assert.That(queryIndex != -1, "pathEnd != -1");

        var command = message.Substring(htmlPrefix.Length, queryIndex - htmlPrefix.Length);
        // The JSON keys are looked up with the dictionary's own comparer, so the key names below
        // must match what the sender writes.
        var queryData = message.Substring(queryIndex + 1).FromJson<Dictionary<string, object>>();

        // An unrecognised command yields null, so the method returns false and Parse goes on to
        // the remaining checks.
        htmlMessage = command switch
        {
            "compare" => new IpcMessage.HtmlCompare(
                Original: GetString(queryData, "Original"),
                Modified: GetString(queryData, "Modified"),
                LayoutOptimisation: GetString(queryData, "LayoutOptimisation"),
                CompareImages: GetBool(queryData, "CompareImages")),
            "compare-selection" => new IpcMessage.HtmlCompareSelection(
                Original: GetString(queryData, "Original"),
                Modified: GetString(queryData, "Modified"),
                Selection: GetString(queryData, "Selection"),
                LayoutOptimisation: GetString(queryData, "LayoutOptimisation"),
                CompareImages: GetBool(queryData, "CompareImages")),
            "annotate-revisions" => new IpcMessage.HtmlAnnotateRevisions(
                Redline: GetString(queryData, "Redline")),
            "serialize-editor-redline" => new IpcMessage.HtmlSerializeEditorRedline(
                Redline: GetString(queryData, "Redline"),
                LayoutOptimisation: GetNonNullString(queryData, "LayoutOptimisation")),
            "prepare-editor-redline" => new IpcMessage.HtmlPrepareEditorRedline(
                Redline: GetString(queryData, "Redline"),
                LayoutOptimisation: GetNonNullString(queryData, "LayoutOptimisation")),
            "accept-revision" => new IpcMessage.HtmlAcceptRevision(
                AnnotatedRedline: GetString(queryData, "AnnotatedRedline"),
                RevisionId: GetString(queryData, "RevisionId")),
            "reject-revision" => new IpcMessage.HtmlRejectRevision(
                AnnotatedRedline: GetString(queryData, "AnnotatedRedline"),
                RevisionId: GetString(queryData, "RevisionId")),
            "accept-all" => new IpcMessage.HtmlAcceptAll(
                AnnotatedRedline: GetString(queryData, "AnnotatedRedline")),
            "reject-all" => new IpcMessage.HtmlRejectAll(
                AnnotatedRedline: GetString(queryData, "AnnotatedRedline")),
            "clear-annotations" => new IpcMessage.HtmlClearAnnotations(
                Redline: GetString(queryData, "Redline")),
            "clear-fragment-annotations" => new IpcMessage.HtmlClearFragmentAnnotations(
                Redline: GetString(queryData, "Redline")),
            "obfuscate-emails" => new IpcMessage.HtmlObfuscateEmails(
                Original: GetNonNullString(queryData, "OriginalHtml"),
                Modified: GetNonNullString(queryData, "ModifiedHtml")),
            "copy" => new IpcMessage.HtmlCopyToClipboard(
                HeadContent: GetString(queryData, "HeadContent"),
                BodyContent: GetString(queryData, "BodyContent")),
            _ => null
        };

        return htmlMessage is not null;
    }

    private static string GetString(Dictionary<string, object> data, string key)
    {
        // The key must be present, because the dictionary indexer throws KeyNotFoundException for
        // a missing key. A null value also fails the assertion. Nothing here catches either
        // failure, so it propagates out of Parse.
        return (data[key]?.ToString()).AssertNotNull();
    }

    private static string GetNonNullString(Dictionary<string, object> data, string key)
    {
        // Lenient counterpart of GetString: a missing key and a null value both give "".
        if (!data.TryGetValue(key, out var value))
            return "";
        
        return value?.ToString() ?? "";
    }

    // --- Query Message Parsing ---

    private static bool TryParseQueryMessage(string message, [NotNullWhen(true)] out IpcMessage? queryMessage)
    {
        // Handles "QUERY:" followed by a JSON object whose "type" field names the request.
        queryMessage = null;

        const string queryPrefix = "QUERY:";
        if (!message.StartsWith(queryPrefix, StringComparison.Ordinal))
        {
            return false;
        }

        // Any failure while reading the JSON or building the message is logged and reported as
        // false, so Parse continues with its later checks instead of throwing.
        try
        {
            var jsonData = message.Substring(queryPrefix.Length);
            var queryData = jsonData.FromJson<Dictionary<string, object>>();

            // The type value must arrive as a .NET string; any other shape is rejected here.
            if (!queryData.TryGetValue("type", out var typeObj) || typeObj is not string type)
            {
                log.Warn("[Desktop Parser] Invalid query format - missing or invalid 'type' field");
                return false;
            }

            log.Debug($"[Desktop Parser] Parsing {type} query ({message.Length} chars)");

            // Each type is compared against the C# record name through nameof, so the sender's
            // "type" must match the class name exactly, for example "GetJobStatusQuery". An
            // unknown name gives null and a false result.
            queryMessage = type switch
            {
                nameof(IpcMessage.IsDmsQuery) => new IpcMessage.IsDmsQuery(
                    FilePath: queryData.TryGetValue("filePath", out var filePath) ? 
                        filePath.ToString() ?? "" : ""),

                nameof(IpcMessage.IsDmsBatchQuery) => new IpcMessage.IsDmsBatchQuery(
                    FilePaths: GetStringArray(queryData, "filePaths")),

                nameof(IpcMessage.GetRecentFilesQuery) => new IpcMessage.GetRecentFilesQuery(
                    Count: queryData.TryGetValue("count", out var countObj) && int.TryParse(countObj.ToString(), out var count) ? 
                        count : 10),

                nameof(IpcMessage.GetOpenOfficeDocumentsQuery) =>
                    new IpcMessage.GetOpenOfficeDocumentsQuery(),

                nameof(IpcMessage.GetDesktopInfoQuery) =>
                    new IpcMessage.GetDesktopInfoQuery(),

                nameof(IpcMessage.GetProfilesQuery) =>
                    new IpcMessage.GetProfilesQuery(),

                nameof(IpcMessage.GetDocumentVersionsQuery) => new IpcMessage.GetDocumentVersionsQuery(
                    DocumentPath: queryData.TryGetValue("documentPath", out var docPath) ? 
                        docPath.ToString() ?? "" : ""),

                nameof(IpcMessage.GetRedlineInEmailLicenseQuery) =>
                    new IpcMessage.GetRedlineInEmailLicenseQuery(),

                nameof(IpcMessage.GetJobStatusQuery) => new IpcMessage.GetJobStatusQuery(
                    JobId: queryData.TryGetValue("jobId", out var jobId) ? 
                        jobId.ToString() ?? "" : ""),

                nameof(IpcMessage.CancelJobCommand) => new IpcMessage.CancelJobCommand(
                    JobId: queryData.TryGetValue("jobId", out var jobIdToCancel) ? 
                        jobIdToCancel.ToString() ?? "" : ""),

                nameof(IpcMessage.GetJobExportOptionsQuery) => new IpcMessage.GetJobExportOptionsQuery(
                    JobId: queryData.TryGetValue("jobId", out var jobIdForOptions) ? 
                        jobIdForOptions.ToString() ?? "" : ""),

                nameof(IpcMessage.ExecuteJobMultiExportCommand) => new IpcMessage.ExecuteJobMultiExportCommand(
                    JobId: queryData.TryGetValue("jobId", out var jobIdForMultiExport) ? 
                        jobIdForMultiExport.ToString() ?? "" : "",
                    CategoryId: queryData.TryGetValue("categoryId", out var categoryId) ? 
                        categoryId.ToString() ?? "" : "",
                    OptionIds: GetStringArray(queryData, "optionIds"),
                    OptionFileExtensions: GetStringArray(queryData, "optionFileExtensions"),
                    OptionFileNames: GetStringArray(queryData, "optionFileNames"),
                    ConfigItemIds: GetStringArray(queryData, "configItemIds"),
                    ConfigItemValues: GetStringArray(queryData, "configItemValues"),
                    ZipOutput: GetBool(queryData, "zipOutput")),

                nameof(IpcMessage.OpenViewerForJobCommand) => new IpcMessage.OpenViewerForJobCommand(
                    JobId: queryData.TryGetValue("jobId", out var jobIdForViewer) ? 
                        jobIdForViewer.ToString() ?? "" : ""),

                nameof(IpcMessage.GetJobChangesDataQuery) => new IpcMessage.GetJobChangesDataQuery(
                    JobId: queryData.TryGetValue("jobId", out var jobIdForChanges) ? 
                        jobIdForChanges.ToString() ?? "" : ""),

                nameof(IpcMessage.PickFromDmsQuery) => new IpcMessage.PickFromDmsQuery(
                    DmsType: queryData.TryGetValue("dmsType", out var dmsType) ? 
                        dmsType.ToString() ?? "" : ""),

                nameof(IpcMessage.GetSettingQuery) => new IpcMessage.GetSettingQuery(
                    SettingName: queryData.TryGetValue("settingName", out var settingName) ? 
                        settingName.ToString() ?? "" : ""),

                nameof(IpcMessage.SetSettingCommand) => new IpcMessage.SetSettingCommand(
                    SettingName: queryData.TryGetValue("settingName", out var settingNameToSet) ? 
                        settingNameToSet.ToString() ?? "" : "",
                    Value: queryData.TryGetValue("value", out var valueToSet) ? 
                        valueToSet.ToString() ?? "" : ""),

                nameof(IpcMessage.GetTempFileQuery) => new IpcMessage.GetTempFileQuery(
                    Uuid: queryData.TryGetValue("uuid", out var uuid) ? 
                        uuid.ToString() ?? "" : ""),

                _ => null
            };

            if (queryMessage != null)
            {
                // Only job-status queries add their job id to the info log line.
                log.Info($"Parsed {type} query" + (queryMessage is IpcMessage.GetJobStatusQuery jobQuery ? $" for job {jobQuery.JobId}" : ""));
            }
            return queryMessage != null;
        }
        catch (Exception ex)
        {
            log.Error("Failed to parse QUERY message", ex);
            return false;
        }
    }

    private static string[] GetStringArray(Dictionary<string, object> data, string key)
    {
        try
        {
            // A missing key yields an empty array instead of an error, so optional lists can be
            // omitted.
            if (!data.TryGetValue(key, out var val))
            {
                log.Warn($"[Desktop Parser] Key {key} not found in queryData");
                return [];
            }

            switch (val)
            {
                case Newtonsoft.Json.Linq.JArray ja:
                {
                    // Newtonsoft arrays are read element by element with ToString, so non-string
                    // elements still produce text.
                    var arr = ja.Select(x => x.ToString()).ToArray();
                    log.Debug($"[Desktop Parser] Parsed {key} as JArray: [{string.Join(", ", arr.Select(LinkRedaction.ForLog))}] (length: {arr.Length})");
                    return arr;
                }
                case System.Text.Json.JsonElement { ValueKind: System.Text.Json.JsonValueKind.Array } jsonEl:
                {
                    // System.Text.Json elements are read with GetString, which turns JSON null
                    // into "" and throws for numbers or other non-string kinds. That exception is
                    // caught below and the whole array becomes empty.
                    var arr = jsonEl.EnumerateArray().Select(x => x.GetString() ?? "").ToArray();
                    log.Debug($"[Desktop Parser] Parsed {key} as JsonElement: [{string.Join(", ", arr.Select(LinkRedaction.ForLog))}] (length: {arr.Length})");
                    return arr;
                }
                default:
                    // A single string, an object, or a null value is not treated as a one-element
                    // list; the result is empty.
                    log.Warn($"[Desktop Parser] Failed to parse {key} as array - value type: {val?.GetType().Name}");
                    return [];
            }
        }
        catch (Exception ex)
        {
            log.Error($"[Desktop Parser] Exception parsing {key}: {ex.Message}", ex);
            return [];
        }
    }
    
    private static bool GetBool(Dictionary<string, object> data, string key)
    {
        try
        {
            // A missing key counts as false, the same as an unreadable value.
            if (!data.TryGetValue(key, out var boolObj))
            {
                log.Debug($"[Desktop Parser] Key {key} not found in queryData, defaulting to false");
                return false;
            }

            // Accepts JSON true/false from either JSON library, real booleans, and strings that
            // bool.TryParse accepts, which ignores case, so "True" and "false" work. Values such
            // as 1 or "yes" fall to the last arm and give false.
            var result = boolObj switch
            {
                // Handle Newtonsoft.Json.Linq.JValue which may contain a boolean
                Newtonsoft.Json.Linq.JValue jValue when jValue.Type == Newtonsoft.Json.Linq.JTokenType.Boolean => jValue.ToObject<bool>(),
                Newtonsoft.Json.Linq.JValue jValue2 when jValue2.Type == Newtonsoft.Json.Linq.JTokenType.String && bool.TryParse(jValue2.ToString(CultureInfo.InvariantCulture), out var parsed) => parsed,
                bool b => b,
                JsonElement { ValueKind: JsonValueKind.True } => true,
                JsonElement { ValueKind: JsonValueKind.False } => false,
                string s when bool.TryParse(s, out var parsedString) => parsedString,
                _ => ((Func<bool>)(() =>
                {
                    log.Debug($"[Desktop Parser] Parsed {key} as boolean: false (default) - value type: {boolObj?.GetType().Name}");
                    return false;
                }))()
            };

            return result;
        }
        catch (Exception ex)
        {
            log.Error($"[Desktop Parser] Exception parsing boolean {key}: {ex.Message}", ex);
            return false;
        }
    }

    // --- Modular Parsing Methods ---

    private static IpcMessage.Empty ParseEmptyMessage()
    {
        return new IpcMessage.Empty();
    }

    private static IpcMessage.LornetecProjectFile ParseLornetecProjectFile(string message)
    {
        // The raw message is used as the path unchanged, with no trimming.
        return new IpcMessage.LornetecProjectFile((FilePath)message);
    }
    
    private static bool IsLikelyPath(string message)
    {
        // A leading '-' marks a switch, so "-a:b" is not taken as a path even though it contains
        // ':'.
        if (message.StartsWith('-')) return false;
        // "C:\docs\a.docx" or "docs/a.docx" counts as a path here; "a.docx" does not, because it
        // has no separator or colon.
        return message.Contains('/') || message.Contains('\\') || message.Contains(':');
    }

    private static IpcMessage.SingleFilePath ParseSingleFilePathMessage(string message, bool run = false)
    {
        var filePath = new FilePath(message);
        log.Debug("Handling IPC message as Single File Path: " + LinkRedaction.ForLog(message));
        // The run flag travels on the message, and IpcMessageAggregator reads it to choose between
        // a one-click batch and a plain comparison.
        return new IpcMessage.SingleFilePath(filePath, run);
    }

    private static IpcMessage.DelimitedArguments ParseDelimitedArgumentsMessage(string message)
    {
        // Empty segments are kept, so "a;;b" becomes ["a","","b"] and a trailing ';' adds a final
        // "".
        var stringArray = message.Split(';').AsImmutableList();
        log.Debug("Handling IPC message as Delimited Args " + LinkRedaction.ForLog(stringArray.ToJson()));
        return new IpcMessage.DelimitedArguments(stringArray);
    }
}
