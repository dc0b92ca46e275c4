/*
 * Builds one IpcMessage variant from an already parsed query-parameter collection, with one Parse
 * method for each kind of request. Each method reads "source" and decides between a file list and
 * single or old/new parameters. File paths go through IpcPathNormalizer, and probeNetworkPaths is
 * passed along where the caller supplies it. The output type comes from
 * QueryStringParser.ParseOutputType. ParseOneClickCompare, ParseVstoAddIn, ParseVersionCompare and
 * ParseCompare throw ArgumentException when no file is given. ParseCompareEmail unescapes and
 * base64-decodes the two email texts.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Lornetec.CompareTool.BackgroundWorker.FileProcessing;
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.BackgroundWorker.Core
{
    /// <summary>
    /// Handles parsing of URL-based IPC messages into IpcMessage objects.
    /// </summary>
    internal static class UrlMessageParser
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UrlMessageParser));

        /// <summary>
        /// Parses OneClick compare messages with support for multiple files.
        /// </summary>
        public static IpcMessage ParseOneClickCompare(NameValueCollection queryParams, bool probeNetworkPaths)
        {
            var source = queryParams["source"];
            var outType = QueryStringParser.ParseOutputType(queryParams);
            // A non-empty file list takes priority, and old/new are then ignored entirely.
            var files = FileDataParser.ParseFileList(queryParams, probeNetworkPaths);

            if (files.Count > 0)
            {
                // A null output type is replaced here by a default CompareAction, while the pair
                // message below receives it as it is, possibly null.
                return new IpcMessage.OneClickMany(files, outType ?? new CompareAction(), source);
            }

            // The result of ParseFileParameter is preferred. Next comes the raw "old" value, and
            // then the "original" alias; whichever is chosen is normalized below.
            var old = FileDataParser.ParseFileParameter(queryParams, "old")
                      ?? queryParams["old"]
                      ?? queryParams["original"];
            var newer = FileDataParser.ParseFileParameter(queryParams, "new")
                        ?? queryParams["new"]
                        ?? queryParams["modified"];

            old = IpcPathNormalizer.Normalize(old, probeNetworkPaths);
            newer = IpcPathNormalizer.Normalize(newer, probeNetworkPaths);

            // One side may be missing; only when both are null is the request rejected.
            if (old != null || newer != null)
            {
                return new IpcMessage.OneClickPair(old, newer, outType, source);
            }

            throw new ArgumentException("you must specify 'files' or, 'old' and/or 'new' params");
        }

        /// <summary>
        /// Parses legacy add-in compatibility messages.
        /// </summary>
        public static IpcMessage.LegacyAddIn ParseLegacyAddIn(NameValueCollection queryParams)
        {
            var source = queryParams["source"];
            return new IpcMessage.LegacyAddIn(source);
        }

        /// <summary>
        /// Parses VSTO add-in compatibility messages.
        /// </summary>
        public static IpcMessage ParseVstoAddIn(NameValueCollection queryParams, bool probeNetworkPaths)
        {
            var source = queryParams["source"];
            var file = IpcPathNormalizer.Normalize(queryParams["file"], probeNetworkPaths);

            // A single "file" wins, and old/new are read only when it is absent.
            if (file != null)
            {
                return new IpcMessage.VstoAddInSingleFile((FilePath)file, source);
            }

            var old = IpcPathNormalizer.Normalize(queryParams["old"], probeNetworkPaths);
            var newer = IpcPathNormalizer.Normalize(queryParams["new"], probeNetworkPaths);

            if (old != null || newer != null)
            {
                return new IpcMessage.VstoAddInTwoFiles((FilePath)old, (FilePath)newer, source);
            }

            throw new ArgumentException("you must specify 'file' or, 'old' and/or 'new' params");
        }

        /// <summary>
        /// Parses version comparison messages.
        /// </summary>
        public static IpcMessage ParseVersionCompare(NameValueCollection queryParams, bool probeNetworkPaths)
        {
            var source = queryParams["source"];
            var modeString = queryParams["mode"];

            // mode is required, and its absence or an unknown value both throw before any file is
            // read.
            if (modeString == null)
                throw new ArgumentException("you must specify the 'mode' parameter");

            // The mode name is matched ignoring case.
            if (!Enum.TryParse<CompareVersionsMode>(modeString, true, out var mode))
                throw new ArgumentException($"invalid mode specified: {modeString}");

            var outType = QueryStringParser.ParseOutputType(queryParams);

            // The single "file" comes first so that it keeps first place after duplicates are
            // removed.
            string[] candidates = [
                IpcPathNormalizer.Normalize(queryParams["file"], probeNetworkPaths),
                .. FileDataParser.ParseFileList(queryParams, probeNetworkPaths)
            ];

            // Drops null, empty and empty-resource entries and removes exact duplicates, keeping
            // the first one. For example, file=a with a list [a, b] gives [a, b] and so a
            // CompareVersionsMany.
            var filePaths = candidates
                .Where(static f => !string.IsNullOrEmpty(f) && !ManyFileLauncherParams.IsEmptyResourceDescriptor(f!))
                .Select(static f => f!)
                .Distinct(StringComparer.Ordinal)
                .AsImmutableList();

            // Two or more paths give the many-file message, one gives the single message, and none
            // throws.
            return filePaths.Count switch
            {
                >= 2 => new IpcMessage.CompareVersionsMany(filePaths, mode, source, outType),
                1 => new IpcMessage.CompareVersions(filePaths[0], mode, source, outType),
                _ => throw new ArgumentException("you must specify the 'file' parameter")
            };
        }

        /// <summary>
        /// Parses comparison messages with support for background mode.
        /// </summary>
        public static IpcMessage ParseCompare(NameValueCollection queryParams, bool probeNetworkPaths)
        {
            var source = queryParams["source"];
            var outType = QueryStringParser.ParseOutputType(queryParams);
            var backgroundModeStr = queryParams["background_mode"];
            var profile = queryParams["profile"];

            // Only "true" in any case turns background mode on, so values such as "1" or "yes"
            // leave it off.
            bool background = !string.IsNullOrEmpty(backgroundModeStr) &&
                              backgroundModeStr.Equals("true", StringComparison.OrdinalIgnoreCase);

            if (background)
            {
                Log.Info("Background comparison requested via background_mode flag");
            }

            if (!string.IsNullOrEmpty(profile))
            {
                Log.Info($"Profile parameter specified: {profile}");
            }

            var files = FileDataParser.ParseFileList(queryParams, probeNetworkPaths);
            if (files.Count > 0)
            {
                return new IpcMessage.ComparisonManyFiles(files, outType, source);
            }

            var old = FileDataParser.ParseFileParameter(queryParams, "old")
                      ?? queryParams["old"]
                      ?? queryParams["original"];
            var newer = FileDataParser.ParseFileParameter(queryParams, "new")
                        ?? queryParams["new"]
                        ?? queryParams["modified"];

            old = IpcPathNormalizer.Normalize(old, probeNetworkPaths);
            newer = IpcPathNormalizer.Normalize(newer, probeNetworkPaths);
            // hideChanges is parsed strictly, so invalid text makes ParseCompare throw
            // ArgumentException; its value is passed as the showHidden argument.
            var showHidden = QueryStringParser.ParseBool(queryParams, "hideChanges");

            // The value is trimmed and lower-cased, so " Merge " selects Merge. Any other value,
            // or none, gives Default.
            var target = queryParams["target"]?.Trim().ToLowerInvariant() switch
            {
                "new" => SelectorTarget.New,
                "merge" => SelectorTarget.Merge,
                _ => SelectorTarget.Default
            };

            // Extract file passwords from URL parameters
            var oldPassword = queryParams["oldpassword"];
            var newPassword = queryParams["newpassword"];

            // The log records only that a password arrived, never its text.
            if (!string.IsNullOrEmpty(oldPassword))
            {
                Log.Debug("Older file password provided via URL parameter");
            }
            if (!string.IsNullOrEmpty(newPassword))
            {
                Log.Debug("Newer file password provided via URL parameter");
            }

            // Extract file selection result URLs from URL parameters
            var oldSelection = queryParams["oldselection"];
            var newSelection = queryParams["newselection"];

            if (!string.IsNullOrEmpty(oldSelection))
            {
                Log.Debug("Older file selection metadata provided via URL parameter");
            }
            if (!string.IsNullOrEmpty(newSelection))
            {
                Log.Debug("Newer file selection metadata provided via URL parameter");
            }

            // Passwords and selection values are passed on raw, without path normalization.
            if (old != null || newer != null)
            {
                return new IpcMessage.ComparisonPair(
                    old,
                    newer,
                    outType,
                    source,
                    showHidden,
                    background,
                    profile,
                    oldPassword,
                    newPassword,
                    oldSelection,
                    newSelection,
                    target);
            }

            throw new ArgumentException("you must specify 'files' or, 'old' and/or 'new' params");
        }

        /// <summary>
        /// Parses Open Redline messages.
        /// </summary>
        public static IpcMessage.OpenRedline ParseOpenRedline(NameValueCollection queryParams)
        {
            var source = queryParams["source"];
            var url = queryParams["url"].NullIfWhiteSpace();
            // Normalize is called with its default, so network paths here are not probed on disk.
            var file = IpcPathNormalizer.Normalize(queryParams["file"]).NullIfWhiteSpace();
            var originalName = queryParams["originalName"].NullIfWhiteSpace();
            var modifiedName = queryParams["modifiedName"].NullIfWhiteSpace();

            return new IpcMessage.OpenRedline(url, file, originalName, modifiedName, source);
        }

        /// <summary>
        /// Parses compare-email messages: each email text comes as base64 of its UTF-8 bytes.
        /// </summary>
        public static IpcMessage.CompareEmail ParseCompareEmail(NameValueCollection queryParams)
        {
            // The source types are unescaped once, and a missing one becomes an empty string;
            // missing content throws inside DecodeEmailContent.
            return new IpcMessage.CompareEmail(
                DecodeEmailContent(queryParams["oldBase64Content"]),
                Uri.UnescapeDataString(queryParams["oldSourceType"] ?? ""),
                DecodeEmailContent(queryParams["newBase64Content"]),
                Uri.UnescapeDataString(queryParams["newSourceType"] ?? ""));
        }

        /// <summary>
        /// The sender url-encodes the base64 and its query builder escapes every value twice, so
        /// escapes are undone until none is left (base64 itself never holds '%') or one no longer changes.
        /// </summary>
        private static string DecodeEmailContent(string? value)
        {
            // Either content parameter being absent gives the same message naming both.
            var base64 = value ?? throw new ArgumentException("you must specify 'oldBase64Content' and 'newBase64Content' params");
            string unescaped;
            // Each pass removes one layer of escaping, for example "x%253D" becomes "x%3D" and
            // then "x=". The loop stops when no '%' is left or a pass changes nothing.
            while (base64.Contains('%') && (unescaped = Uri.UnescapeDataString(base64)) != base64)
                base64 = unescaped;

            // Text that is not valid base64 makes Convert.FromBase64String throw a
            // FormatException.
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}
