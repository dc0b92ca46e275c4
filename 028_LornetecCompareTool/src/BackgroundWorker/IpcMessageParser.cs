/*
 * Turns a raw IPC string into a typed IpcMessage. Parse tries the forms in a fixed order. First
 * come html messages with a JSON body, then lornetec URLs carrying base64 file payloads, then
 * empty input and project-file paths. Next come lornetec URIs dispatched by host, and last the
 * plain-text fallbacks. The host handlers share helpers that read query parameters, write embedded
 * base64 payloads to files under the temp directory, decode path parameters and turn the "run"
 * parameter into a CompareAction. Handlers report bad input with ArgumentException, except on the
 * base64 route, where failures are logged and parsing continues.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using Lornetec.CompareTool.DotLornetec;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using System.IO;
using System.Collections.Generic;

namespace Lornetec.CompareTool.BackgroundWorker;

internal static class IpcMessageParser
{
    /// <summary>
    /// The logger is named after the declaring type, resolved by reflection at type initialisation.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    ///     <see cref="IpcMessageParserTests.It_works" />
    /// </summary>
    [SuppressMessage(
        "ReSharper",
        "EmptyGeneralCatchClause",
        Justification = "intentionally swallowing exceptions when trying to work out how to handle the message, at the end we fallback to an exception"
    )]
    public static IpcMessage Parse(string message)
    {
        // Only the first 70 characters are logged because messages can carry whole files as
        // base64; the full length goes on a separate line.
        Log.Info($"Parsing IPC message: {message.Truncate(70)}");
        Log.Info($"Full message length: {message.Length}");

        // New modular HTML parser that doesn't rely on filenames
        if (TryParseHtmlMessage(message, out var htmlMessage))
        {
            return htmlMessage;
        }

        // Handle Base64 encoded messages (for Chromium's 2048 character URL limit)
        if (TryParseBase64EncodedMessage(message, out var base64Message))
        {
            return base64Message;
        }

        if (string.IsNullOrWhiteSpace(message))
        {
            return HandleEmpty();
        }

        // Double-click on .lornetec project file
        if (message.IsLornetecProjectFile())
        {
            return HandleSingleFileParam(message);
        }

        // Any string that is not an absolute URI, or an absolute URI with another scheme, skips
        // this block and reaches the plain-text fallbacks below.
        if (Uri.TryCreate(message, UriKind.Absolute, out var uri) && uri.Scheme == "lornetec")
        {
            Log.Info($"URI parsed successfully. Scheme: {uri.Scheme}, Host: {uri.Host}");
            var queryParams = uri.ParseQueryString();
            Log.Info($"Query params count: {queryParams.Count}");
            Log.Info($"Has filedata: {queryParams["filedata"] != null}");
            Log.Info($"Has filename: {queryParams["filename"] != null}");
            return uri.Host switch
            {
                "oneclick"            => HandleOneClick(queryParams),
                "addincompare"        => HandleLegacyAddIn(queryParams),
                "vstoaddincompare"    => HandleVstoAddIn(queryParams),
                "compareversions"     => HandleCompareVersions(queryParams),
                "compare"             => HandleCompare(queryParams),
                "silent"              => HandleSilent(),
                _ when uri.AbsolutePath.IsLornetecProjectFile() => HandleSingleFileParam(uri.AbsolutePath),
                _ when uri.AbsolutePath != "/"                   => HandleDelimitedArguments(uri.AbsolutePath),
                _                                                => HandleEmpty()
            };
        }

        // Reached for every non-lornetec string, including ordinary file paths, so this error line
        // does not by itself mean the message will fail.
        Log.Error("URI.TryCreate failed - message too long or malformed");
        if (message.StartsWith("-run;", StringComparison.Ordinal))
        {
            // The remainder after the prefix is treated as one path, flagged true. For example,
            // "-run;C:\a.docx" gives the path "C:\a.docx".
            return new IpcMessage.SingleFilePath(message.Substring("-run;".Length), true);
        }
        // Any other string with a semicolon becomes an argument list; with none, the whole string
        // is taken as one file path.
        if (message.Contains(";"))
        {
            return HandleDelimitedArguments(message);
        }
        return new IpcMessage.SingleFilePath(message);
    }

    private static bool TryParseHtmlMessage(string message, [NotNullWhen(true)] out IpcMessage? ipcMessage)
    {
        ipcMessage = null;
        // Ordinal comparison, so the prefix must match exactly in case.
        if (!message.StartsWith("lornetec://html/", StringComparison.Ordinal))
        {
            return false;
        }

        // The first '?' ends the path. An html message with no '?' stops at the assertion instead
        // of returning false.
        var pathEnd = message.IndexOf('?');
        Assert.That(pathEnd != -1, nameof(pathEnd) + " != -1");

        var path = message.Substring("lornetec://html/".Length, pathEnd - "lornetec://html/".Length);
        // Everything after '?' is a JSON object of string values, not URL-encoded pairs. A missing
        // key makes the dictionary indexer throw KeyNotFoundException, and a null value fails
        // AssertNotNull.
        var parameters = message.Substring(pathEnd + 1).FromJson<Dictionary<string, string>>();

        // An unknown path yields null, so the method returns false and Parse goes on to the other
        // forms.
        ipcMessage = path switch
        {
            "compare" => new IpcMessage.HtmlCompare(
                parameters["Original"].AssertNotNull(),
                parameters["Modified"].AssertNotNull(),
                parameters["LayoutOptimisation"].AssertNotNull()),
            "annotate-revisions" => new IpcMessage.HtmlAnnotateRevisions(
                parameters["Redline"].AssertNotNull()),
            "accept-revision" => new IpcMessage.HtmlAcceptRevision(
                parameters["AnnotatedRedline"].AssertNotNull(),
                parameters["RevisionId"].AssertNotNull()),
            "reject-revision" => new IpcMessage.HtmlRejectRevision(
                parameters["AnnotatedRedline"].AssertNotNull(),
                parameters["RevisionId"].AssertNotNull()),
            "clear-annotations" => new IpcMessage.HtmlClearAnnotations(
                parameters["Redline"].AssertNotNull()),
            _ => null
        };

        return ipcMessage is not null;
    }

    private static bool TryParseBase64EncodedMessage(string message, [NotNullWhen(true)] out IpcMessage? ipcMessage)
    {
        ipcMessage = null;
        
        // Check if this is a Base64 encoded message
        if (!message.StartsWith("lornetec://", StringComparison.Ordinal))
        {
            return false;
        }
        
        // Check if it contains Base64 data
        if (!message.Contains("filedata=base64%3a") && !message.Contains("olddata=base64%3a") && !message.Contains("newdata=base64%3a"))
        {
            return false;
        }

        try
        {
            // Manually extract and decode Base64 data from the URL
            var hostStart = message.IndexOf("://") + 3;
            var queryStart = message.IndexOf('?', hostStart);
            if (queryStart == -1)
            {
                return false;
            }

            // The host is everything between "://" and '?', so a trailing slash such as
            // "oneclick/?..." gives "oneclick/", which matches no case.
            var host = message.Substring(hostStart, queryStart - hostStart);
            var queryString = message.Substring(queryStart + 1);

            // Parse the query string manually to preserve Base64 data
            var queryParams = ParseQueryStringManually(queryString);
            Log.Info($"Parsed Base64 message - Host: {host}, Params: {queryParams.Count}");

            // Process the message based on host
            ipcMessage = host switch
            {
                "oneclick" => HandleOneClick(queryParams),
                "compare" => HandleCompare(queryParams),
                _ => null
            };

            return ipcMessage != null;
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to parse Base64 message manually", ex);
            return false;
        }
    }

    private static NameValueCollection ParseQueryStringManually(string queryString)
    {
        var queryParams = new NameValueCollection();
        if (string.IsNullOrEmpty(queryString))
        {
            return queryParams;
        }

        // Each pair is split at its first '=' only, so "a=b=c" gives key "a" and value "b=c", and
        // base64 '=' padding stays in the value.
        var pairs = queryString.Split('&');
        foreach (var pair in pairs)
        {
            var equalIndex = pair.IndexOf('=');
            if (equalIndex == -1)
            {
                // Key without value
                queryParams.Add(Uri.UnescapeDataString(pair), "");
            }
            else
            {
                var key = Uri.UnescapeDataString(pair.Substring(0, equalIndex));
                var value = Uri.UnescapeDataString(pair.Substring(equalIndex + 1));
                // Add appends, so a repeated key keeps every value. GetValues returns them all,
                // while the indexer returns them joined with commas.
                queryParams.Add(key, value);
            }
        }
        
        return queryParams;
    }

    private static IpcMessage HandleOneClick(NameValueCollection queryString)
    {
        var source = queryString["source"];

        var compareAction = ParseCompareAction(queryString);
        // A file list takes precedence; old and new are read only when it is empty.
        var files = GetFileParams(queryString);

        if (files.Count > 0)
        {
            return new IpcMessage.OneClickMany(
                files,
                compareAction ?? new CompareAction((CompareDescriptor)null),
                source);
        }

        // Each side is looked up in order: embedded data ("olddata" with "oldname"), then "old",
        // then "original". On this route the values are not path-normalised.
        var old = GetNullableFileDataParam(queryString, "old") ?? queryString["old"] ?? queryString["original"];
        var new_ = GetNullableFileDataParam(queryString, "new") ?? queryString["new"] ?? queryString["modified"];
        // One side is enough; the other stays null.
        if (old is not null || new_ is not null)
        {
            return new IpcMessage.OneClickPair(old, new_, compareAction, source);
        }

        throw new ArgumentException("you must specify 'files' or, 'old' and/or 'new' params");
    }

    private static IpcMessage.Empty? HandleEmpty()
    {
        return new IpcMessage.Empty();
    }

    private static IpcMessage.LornetecProjectFile? HandleSingleFileParam(
        string param
    )
    {
        return new IpcMessage.LornetecProjectFile(param);
    }


    private static IpcMessage.LegacyAddIn HandleLegacyAddIn(
        NameValueCollection queryString
    )
    {
        var source = queryString["source"];
        return new IpcMessage.LegacyAddIn(source);
    }

    private static IpcMessage HandleVstoAddIn(NameValueCollection queryString)
    {
        var source = queryString["source"];
        // A single "file" wins over "old" and "new".
        var file = queryString["file"];
        if (file != null)
        {
            return new IpcMessage.VstoAddInSingleFile(file, source);
        }
        var old = queryString["old"];
        var new_ = queryString["new"];
        if (old != null || new_ != null)
        {
            return new IpcMessage.VstoAddInTwoFiles(old, new_, source);
        }
        throw new ArgumentException("you must specify 'file' or, 'old' and/or 'new' params");
    }

    private static IpcMessage.CompareVersions HandleCompareVersions(NameValueCollection queryString)
    {
        var source = queryString["source"];

        var file = queryString["file"];

        if (file is null)
        {
            throw new ArgumentException("you must specify the 'file' parameter");
        }

        var modeString = queryString["mode"];

        if (modeString is null)
        {
            throw new ArgumentException("you must specify the 'mode' parameter");
        }

        // The match is case-insensitive, and the parsed mode is passed on along with any "run"
        // action.
        if (Enum.TryParse<CompareVersionsMode>(modeString, true, out var mode) is false)
        {
            throw new ArgumentException($"invalid mode specified: {modeString}");
        }

        return new IpcMessage.CompareVersions(file, mode, source, ParseCompareAction(queryString));
    }

    private static IpcMessage HandleCompare(
        NameValueCollection queryString
    )
    {
        var source          = queryString["source"];
        var compareAction   = ParseCompareAction(queryString);
        var files           = GetFileParams(queryString);

        // Unlike the one-click route, the action can stay null here.
        if (files.Count > 0)
        {
            return new IpcMessage.ComparisonManyFiles(
                files,
                compareAction,
                source
            );
        }

        // An embedded payload beats a plain path, and "original" is read only when "old" is
        // missing or empty. The result is then normalised, which decodes it again.
        var old = GetNullableFileDataParam(queryString, "old") ?? GetNullableString(queryString, "old") ?? GetNullableString(queryString, "original");
        old = NormalizeFilePathParameter(old);
        var new_ = GetNullableFileDataParam(queryString, "new") ?? GetNullableString(queryString, "new") ?? GetNullableString(queryString, "modified");
        new_ = NormalizeFilePathParameter(new_);
        // Absent gives null; any value that is not a boolean throws ArgumentException.
        var hideChanges = GetNullableBool(queryString, "hideChanges");

        if (old is not null || new_ is not null)
        {
            return new IpcMessage.ComparisonPair(
                old,
                new_,
                compareAction,
                source,
                hideChanges
            );
        }

        throw new ArgumentException("you must specify 'files' or, 'old' and/or 'new' params");
    }

    private static string? GetNullableString(NameValueCollection queryString, string key)
    {
        var value = queryString[key];
        // An empty value counts as absent, so old= falls back to original.
        if (string.IsNullOrEmpty(value))
        {
            return null;
        }

        // Handle double encoding: try decoding twice to catch %252b -> %2b -> +
        var firstDecode = Uri.UnescapeDataString(value);
        // A second decode runs only if a %XX sequence is left. For example, "a%2541" becomes
        // "a%41" and then "aA".
        var decoded = IsHexEncoded(firstDecode) ? Uri.UnescapeDataString(firstDecode) : firstDecode;
        return decoded;
    }

    private static string? NormalizeFilePathParameter(string? path)
    {
        if (string.IsNullOrEmpty(path))
        {
            // Null and empty pass through unchanged, so the caller's null check still sees them.
            return path;
        }

        // Handle any remaining double encoding: %2b (+ character) should become + in the file path
        // This catches cases where single decoding in GetNullableString didn't complete
        var decoded = Uri.UnescapeDataString(path);
        var finalPath = IsHexEncoded(decoded) ? Uri.UnescapeDataString(decoded) : decoded;
        
        // Fix for spaces encoded as + in file paths
        // The issue: URL encoding converts spaces to +, and then URL parameter decoding doesn't convert + back to space
        // Solution: If the path contains + but doesn't have %2B, and the path with + replaced by space exists, use that
        if (finalPath.IndexOf('+') >= 0 && finalPath.IndexOf("%2B", StringComparison.OrdinalIgnoreCase) < 0)
        {
            var pathWithSpaces = finalPath.Replace('+', ' ');
            if (File.Exists(pathWithSpaces))
            {
                return pathWithSpaces; // File exists with actual spaces, return that version
            }
        }
        
        // Additional fallback: If we can't resolve the file path, try different decoding approaches
        if (!File.Exists(finalPath))
        {
            var pathWithSpaces = finalPath.Replace('+', ' ');
            if (pathWithSpaces != finalPath && File.Exists(pathWithSpaces))
            {
                return pathWithSpaces;
            }
        }
        
        return finalPath;
    }

    private static bool IsHexEncoded(string input)
    {
        // The bound stops two characters before the end, so the last checked '%' still has two
        // digits after it. Strings shorter than three characters always return false.
        for (int i = 0; i < input.Length - 2; i++)
        {
            if (input[i] == '%' && 
                Uri.IsHexDigit(input[i + 1]) && 
                Uri.IsHexDigit(input[i + 2]))
            {
                return true;
            }
        }
        return false;
    }

    private static IpcMessage.DelimitedArguments HandleDelimitedArguments(string uri)
    {
        // Empty entries are kept, so "a;;b" gives ["a", "", "b"].
        var delimitedArguments = uri.Split(';').AsImmutableList();
        Log.Debug($"Handling IPC message as Delimited Args {delimitedArguments.ToJson()}");
        return new IpcMessage.DelimitedArguments(delimitedArguments);
    }

    private static ImmutableList<string> GetFileParams(NameValueCollection queryString)
    {
        List<string> foundFiles = new List<string>();
        
        // Legacy support for direct file paths
        var legacyFiles = queryString.GetValues("files");
        if (legacyFiles is not null)
        {
            foundFiles.AddRange(legacyFiles);
        }
        
        // New Base64 file data support
        var fileDataValues = queryString.GetValues("filedata");
        var fileNameValues = queryString.GetValues("filename");
        if (fileDataValues is not null && fileNameValues is not null)
        {
            // Data and names are paired by index and extras are dropped. For example, three
            // filedata values with two filename values give at most two files. A failed entry is
            // skipped, so the list can be shorter.
            var minLength = Math.Min(fileDataValues.Length, fileNameValues.Length);
            for (int i = 0; i < minLength; i++)
            {
                var tempFilePath = CreateTempFileFromEmbeddedData(fileDataValues[i], fileNameValues[i]);
                if (tempFilePath != null)
                {
                    foundFiles.Add(tempFilePath);
                }
            }
        }
        
        return foundFiles.AsImmutableList();
    }

    /// <summary>
    /// The prefix picks the key pair: "old" reads "olddata" and "oldname". Both must be present, or
    /// null is returned.
    /// </summary>
    private static string? GetNullableFileDataParam(NameValueCollection queryString, string prefix = "file")
    {
        var fileDataKey = $"{prefix}data";
        var fileNameKey = $"{prefix}name";
        
        var fileData = queryString[fileDataKey];
        var fileName = queryString[fileNameKey];
        
        if (fileData is null || fileName is null)
        {
            return null;
        }

        return CreateTempFileFromEmbeddedData(fileData, fileName);
    }

    /// <summary>
    /// Creates a temporary file from embedded data and returns the file path.
    /// </summary>
    private static string? CreateTempFileFromEmbeddedData(string fileData, string fileName)
    {
        try
        {
            // Embedded file data should be prefixed with "base64:"
            if (!fileData.StartsWith("base64:", StringComparison.Ordinal))
            {
                Log.Warn($"Unsupported embedded data format for {fileName}: {fileData.Substring(0, Math.Min(50, fileData.Length))}...");
                return null;
            }

            var base64Data = fileData.Substring("base64:".Length);
            // Invalid base64 throws here and is caught below, so the caller gets null rather than
            // an exception.
            var fileBytes = Convert.FromBase64String(base64Data);
            
            // Create a temporary file with the original filename context
            var tempDirectory = Path.Combine(Path.GetTempPath(), "ElraVanFiles");
            Directory.CreateDirectory(tempDirectory);
            
            // Each file gets its own 8-character folder, so two payloads with the same name don't
            // overwrite each other.
            var uniqueDir = Path.Combine(tempDirectory, Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(uniqueDir);
            
            // GetFileName drops any directory part of the supplied name, so the file always lands
            // inside the unique folder.
            var tempFilePath = Path.Combine(uniqueDir, Path.GetFileName(fileName));
            File.WriteAllBytes(tempFilePath, fileBytes);
            
            Log.Info($"Created temp file from embedded data: {fileName} -> {tempFilePath} ({fileBytes.Length} bytes)");
            return tempFilePath;
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to create temp file from embedded data for {fileName}", ex);
            return null;
        }
    }

    private static CompareAction? ParseCompareAction(NameValueCollection queryString)
    {
        var compareQueryString = queryString["run"];
        if (compareQueryString is null)
        {
            return null;
        }

        // "true" and "false" in any casing give the default action or null; any other text is read
        // as a descriptor string.
        if (bool.TryParse(compareQueryString, out var runCompare))
        {
            return runCompare ? new CompareAction((CompareDescriptor)null) : null;
        }

        return CompareAction.FromDescriptorString(compareQueryString);
    }

    private static bool? GetNullableBool(NameValueCollection queryString, string key)
    {
        // Absent means null; present but empty fails TryParse and throws.
        var value = queryString.Get(key);
        if (value is null)
        {
            return null;
        }
        if (!bool.TryParse(value, out var result))
        {
            throw new ArgumentException($"invalid '{key}' parameter: {value}");
        }

        return result;
    }

    private static IpcMessage.Silent HandleSilent()
    {
        return new IpcMessage.Silent();
    }
}
