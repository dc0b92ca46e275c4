using Lornetec.FrontendBundle.ComparisonViewer;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

namespace Lornetec.FrontendBundle.ComparisonViewer
{
    /// <summary>
    /// Represents a status tag displayed in the Hunk Review Menu.
    /// </summary>
    public class StatusTag : IStatusTag
    {
        public string Color { get; set; }
        public string Label { get; set; }
        public string Shortcut { get; set; }

        public StatusTag(string color, string label, string shortcut = null)
        {
            Color = color;
            Label = label;
            Shortcut = shortcut;
        }
    }

    /// <summary>
    /// Static helper class for parsing custom status tags from Dms into status tag objects sent to Bundle.
    /// </summary>
    public class CustomStatusTagsHelper
    {
        /// <summary>
        /// Parses a JSON string selected from Dms custom status tags panel into a list of status tag objects with regex validation and 5-tag limit.
        /// </summary>
        /// <param name="jsonString">The JSON string containing status tag configurations.</param>
        /// <returns>A list of valid StatusTag objects.</returns>
        public static List<IStatusTag> ParseJsonString(string jsonString)
        {
            // Every failure path returns this list, so callers get an empty list rather than null
            // for empty, invalid or unparsable input.
            var statusTags = new List<IStatusTag>();
            
            if (string.IsNullOrEmpty(jsonString))
            {
                return statusTags;
            }

            try
            {
                // The input must be a JSON array; an object or scalar at the top level throws and
                // yields an empty list.
                var jsonArray = JArray.Parse(jsonString);
                // Duplicates are detected on the trimmed label, so "Done" and " Done " count as
                // the same tag and only the first is kept.
                var seenLabels = new HashSet<string>();

                foreach (var tag in jsonArray)
                {
                    try
                    {
                        // An entry that is not an object, or a field that is not a string, throws
                        // here and that entry alone is skipped.
                        var color = tag.Value<string>("color");
                        var label = tag.Value<string>("label");
                        var shortcut = tag.Value<string>("shortcut");

                        // Validate color matches #RRGGBB format (6 hex digits only)
                        // Alpha (#RRGGBBAA) and shorthand (#RGB) formats are rejected
                        var colorRegex = new Regex(@"^#[0-9A-Fa-f]{6}$");
                        // Entries need a color and a non-blank label; shortcut is optional and
                        // passed on as given, including null.
                        if (color != null && colorRegex.IsMatch(color) && !string.IsNullOrWhiteSpace(label))
                        {
                            label = label.Trim();

                            // Check for duplicate labels (case-sensitive to match Bundle's Map behavior)
                            if (seenLabels.Add(label))
                            {
                                var statusTag = new StatusTag(color, label, shortcut);
                                // At most five valid, distinct entries are returned.
                                statusTags.Add(statusTag);
                                if (statusTags.Count >= 5)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Skip invalid entries silently
                    }
                }
            }
            catch (JsonException)
            {
                // Return empty list if JSON parsing fails
                return statusTags;
            }

            return statusTags;
        }
    }
}
