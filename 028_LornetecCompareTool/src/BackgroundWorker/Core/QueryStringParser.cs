using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using log4net;

namespace Lornetec.CompareTool.BackgroundWorker.Core
{
    /// <summary>
    /// Handles URL parsing and query string parameter processing for IPC messages.
    /// </summary>
    internal static class QueryStringParser
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(QueryStringParser));
        /// <summary>
        /// Used with a count of 2, so only the first '=' splits: "a=b=c" gives key "a" and value
        /// "b=c".
        /// </summary>
        internal static readonly char[] separator = { '=' };

        /// <summary>
        /// Attempts to parse a message as a URL with lornetec:// scheme.
        /// Returns false if the message is not a valid lornetec URL.
        /// </summary>
        public static bool TryParseUrlComponents(string message, [NotNullWhen(true)] out string? host, out NameValueCollection queryParams)
        {
            host = null;
            queryParams = new NameValueCollection();

            try
            {
                // First try: Standard URI parsing using Uri.TryCreate for proper validation
                if (Uri.TryCreate(message, UriKind.Absolute, out var uri) && uri.Scheme == "lornetec")
                {
                    host = uri.Host;
                    // HttpUtility.ParseQueryString skips the leading '?' of uri.Query, decodes
                    // escapes and turns '+' into a space.
                    queryParams = HttpUtility.ParseQueryString(uri.Query);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Warn($"Failed to parse URL components using Uri.TryCreate: {ex.Message}");
            }

            // Fallback: manual parsing for malformed URIs
            return TryParseUrlComponentsManually(message, out host, out queryParams);
        }

        private static bool TryParseUrlComponentsManually(string message, [NotNullWhen(true)] out string? host, out NameValueCollection queryParams)
        {
            host = null;
            queryParams = new NameValueCollection();

            try
            {
                if (!message.StartsWith("lornetec://", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                var withoutScheme = message.Substring("lornetec://".Length);
                var qMark = withoutScheme.IndexOf('?');
                if (qMark == -1)
                {
                    // No query string
                    host = withoutScheme;
                    // With no '?' the whole remainder is the host and the parameter collection
                    // stays empty.
                    return true;
                }

                host = withoutScheme.Substring(0, qMark);
                var qs = withoutScheme.Substring(qMark + 1);

                queryParams = ParseQueryStringManually(qs);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to parse URL components manually", ex);
                return false;
            }
        }

        /// <summary>
        /// Manually parses a query string into NameValueCollection, handling malformed URIs
        /// </summary>
        public static NameValueCollection ParseQueryStringManually(string queryString)
        {
            var collection = new NameValueCollection();

            if (string.IsNullOrEmpty(queryString))
            {
                return collection;
            }

            // Split by & to get individual parameters
            var parameters = queryString.Split('&');
            // An empty segment, as in "a=1&&b=2", adds a key "" with the value "".
            foreach (string param in parameters)
            {
                var parts = param.Split(separator, 2); // Split by = but limit to 2 parts

                if (parts.Length == 2)
                {
                    // Key=value parameter
                    var key = Uri.UnescapeDataString(parts[0].Replace('+', ' '));
                    // '+' becomes a space before unescaping, so a literal plus has to arrive as
                    // %2B: "a+b%2Bc" becomes "a b+c".
                    var value = Uri.UnescapeDataString(parts[1].Replace('+', ' '));
                    // Add appends, so a repeated key keeps each value, and the indexer then
                    // returns them joined with commas.
                    collection.Add(key, value);
                }
                else if (parts.Length == 1)
                {
                    // Key without value
                    var key = Uri.UnescapeDataString(parts[0].Replace('+', ' '));
                    collection.Add(key, "");
                }
            }

            return collection;
        }

        /// <summary>
        /// Parses output type from query parameters (run=type format or comparisonType=Type format).
        /// </summary>
        /// <param name="queryParams">The query parameters.</param>
        /// <returns>The compare action, or null if no run action found.</returns>
        public static CompareAction? ParseOutputType(NameValueCollection queryParams)
        {
            var run = queryParams["run"];
            // A missing run parameter means no action at all.
            if (run == null) return null;

            // Only true/false text takes this branch. run=false returns null, while run=true picks
            // the action from comparisonType. Any other run text is treated as a descriptor
            // further down.
            if (bool.TryParse(run, out var shouldRun))
            {
                if (!shouldRun) return null;

                var comparisonTypeParam = queryParams["comparisonType"];
                Log.InfoFormat("[QueryStringParser] Processing URL parameters - run={0}, comparisonType={1}",
                    shouldRun, comparisonTypeParam ?? "null");

                if (!string.IsNullOrEmpty(comparisonTypeParam))
                {
                    try
                    {
                        var backgroundType = BackgroundComparisonTypeExtensions.FromString(comparisonTypeParam);
                        // Only the three listed types have a descriptor. Any other value gives
                        // null and falls through to the default action; for example,
                        // comparisonType parsed to Redline yields "Redline:OpenComparison".
                        var descriptor = backgroundType switch
                        {
                            BackgroundComparisonType.SideBySide => "Lornetec:OpenComparison",
                            BackgroundComparisonType.Redline => "Redline:OpenComparison",
                            BackgroundComparisonType.TrackChanges => "TrackChangesWord:OpenComparison",
                            _ => null
                        };

                        if (descriptor != null)
                        {
                            Log.InfoFormat("[QueryStringParser] Successfully mapped {0} to descriptor: {1}",
                                comparisonTypeParam, descriptor);
                            return CompareAction.FromDescriptorString(descriptor);
                        }
                        else
                        {
                            Log.WarnFormat("[QueryStringParser] No descriptor mapping found for backgroundType: {0}",
                                backgroundType);
                        }
                    }
                    catch (ArgumentException ex)
                    {
                        // A failed lookup is only logged, and control falls through to the default
                        // action instead of failing the message.
                        Log.WarnFormat("[QueryStringParser] Failed to parse comparisonType '{0}': {1}",
                            comparisonTypeParam, ex.Message);
                    }
                }

                Log.Info("[QueryStringParser] Using default CompareAction (no valid comparisonType found)");
                // run=true with a comparisonType that is missing, unmapped or unparsable still
                // returns a default CompareAction, never null.
                return new CompareAction();
            }

            // Non-boolean run text, such as run=Lornetec:OpenComparison, goes straight to
            // FromDescriptorString.
            return CompareAction.FromDescriptorString(run);
        }

        /// <summary>
        /// Parses a boolean parameter from query parameters.
        /// </summary>
        /// <param name="queryParams">The query parameters.</param>
        /// <param name="query">The parameter name.</param>
        /// <returns>True, false, or null if not specified.</returns>
        public static bool? ParseBool(NameValueCollection queryParams, string query)
        {
            var param = queryParams.Get(query);
            // Get returns null only when the key is absent. A present but empty value such as "x="
            // fails TryParse and throws.
            if (param == null) return null;

            // Unparsable text throws an ArgumentException that names both the parameter and its
            // value.
            if (!bool.TryParse(param, out var value))
                throw new ArgumentException($"invalid '{query}' parameter: {param}");

            return value;
        }
    }
}
