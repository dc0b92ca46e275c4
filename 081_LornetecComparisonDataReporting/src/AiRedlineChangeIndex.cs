/*
 * Finds redline markup, comment markers and image-replacement markers in a Markdown string, and
 * records each one as a kind with start and end offsets counted in Unicode code points. Build
 * first picks a scan start past the first blank line that follows any leading front matter. It
 * then collects UTF-16 regions from three regexes, sorts them by start, and converts each bound
 * through one shared CodePointPositions cursor. The entries are wrapped in an
 * AiRedlineChangeIndexDocument stamped with the format version and offset unit, and Serialize
 * writes that as camelCase JSON.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Lornetec.ComparisonData.Reporting
{
    /// <summary>
    /// Deterministically segments a Markdown string into redline regions.
    /// Offsets are Unicode code-point indexes.
    /// </summary>
    public static class AiRedlineChangeIndex
    {
        public const int FormatVersion = 1;
        public const string CodePointUnit = "codePoint";

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        /// <summary>
        /// Matches {-...-} or {+...+} unless an odd run of backslashes precedes it. The sign
        /// captured in group 1 must also close the region, backslash escapes are skipped over, and
        /// one level of nested braces with the same sign is allowed. The optional from prefix and
        /// to suffix mark the two ends of a move.
        /// </summary>
        private static readonly Regex RedlineRegex = new Regex(
            @"(?<!(?<!\\)\\(?:\\\\)*)(?<from>" +
            Regex.Escape("[>>moved-from>>] ") + ")?" +
            @"(?<!(?<!\\)\\(?:\\\\)*)\{([-+])(?:\\[\s\S]|\{\1(?:\\[\s\S]|[^\\])*?\1\}|[^\\])*?\1\}(?<to>" +
            Regex.Escape(" [<<moved-to<<]") + ")?",
            RegexOptions.Compiled,
            MarkerEscape.MatchTimeout);

        /// <summary>
        /// TrimEnd drops the trailing space, so the stored marker is the bracketed text alone;
        /// Build compares match values against it to tell added from removed.
        /// </summary>
        private static readonly string CommentAdd =
            "[comment added] ".TrimEnd();
        /// <summary>
        /// Matches either comment marker unless it is escaped by an odd number of backslashes.
        /// </summary>
        private static readonly Regex CommentRegex = new Regex(
            @"(?<!(?<!\\)\\(?:\\\\)*)(?:" +
            Regex.Escape(CommentAdd) + "|" +
            Regex.Escape("[comment removed] ".TrimEnd()) + ")",
            RegexOptions.Compiled,
            MarkerEscape.MatchTimeout);

        private static readonly Regex ImageRegex = new Regex(
            @"(?<!(?<!\\)\\(?:\\\\)*)" +
            Regex.Escape("[image replaced]"),
            RegexOptions.Compiled,
            MarkerEscape.MatchTimeout);

        // A leading YAML front-matter block, delimited by "---" lines.
        // Only a closed header counts.
        private static readonly Regex FrontMatterRegex = new Regex(
            @"\A" + Regex.Escape("---") +
            @"\r?\n[\s\S]*?\n" +
            Regex.Escape("---") + @"\r?\n",
            RegexOptions.Compiled,
            MarkerEscape.MatchTimeout);

        public static AiRedlineChangeIndexDocument Build(string markdown)
        {
            // Text before bodyStart is never scanned, so markers in front matter or in the first
            // paragraph yield no entries; with no blank line at all, nothing is scanned.
            var bodyStart = LeadingFrontMatterLength(markdown);
            var regions = new List<(string kind, int start, int end)>();
            foreach (Match match in RedlineRegex.Matches(markdown, bodyStart))
            {
                // UTF-16 bounds with an exclusive end; they become code points later.
                regions.Add((RedlineKind(match), match.Index, match.Index + match.Length));
            }
            foreach (Match match in CommentRegex.Matches(markdown, bodyStart))
            {
                // A comment change spans the whole line holding its marker.
                var lineStart = markdown.LastIndexOf('\n', match.Index) + 1;
                // On the first line LastIndexOf returns -1, so lineStart becomes 0. The end stops
                // before the newline, or at the text end on the last line.
                var lineEnd = markdown.IndexOf('\n', match.Index);
                var kind = match.Value == CommentAdd ? "comment-added" : "comment-removed";
                regions.Add((kind, lineStart, lineEnd < 0 ? markdown.Length : lineEnd));
            }
            foreach (Match match in ImageRegex.Matches(markdown, bodyStart))
            {
                regions.Add(("image-replaced", match.Index, match.Index + match.Length));
            }

            // Regions from the three passes can overlap, for example a comment line that holds a
            // redline; all of them are kept and only ordered by start.
            regions.Sort((a, b) => a.start.CompareTo(b.start));

            // Starts rise after sorting, but an end can pass the next start, so some queries
            // restart the cursor from zero.
            var positions = new CodePointPositions(markdown);
            var changes = new List<AiRedlineChangeIndexEntry>(regions.Count);
            foreach (var region in regions)
            {
                changes.Add(new AiRedlineChangeIndexEntry(
                    region.kind, positions.Of(region.start), positions.Of(region.end)));
            }

            // Length is the code-point count of the whole text: "a😀b" has 4 UTF-16 units but
            // Length 3.
            return new AiRedlineChangeIndexDocument(positions.Of(markdown.Length), changes);
        }

        /// <summary>
        /// Produces the properties version, offsetUnit, length and changes, each entry holding
        /// kind, start and end.
        /// </summary>
        public static string Serialize(AiRedlineChangeIndexDocument index) =>
            JsonSerializer.Serialize(index, JsonOptions);

        /// <summary>
        /// Start of the scanned body: just past the first blank line after any
        /// leading front matter, or the end of the text if there is none.
        /// </summary>
        private static int LeadingFrontMatterLength(string md)
        {
            var match = FrontMatterRegex.Match(md);
            var prefixEnd = match.Success ? match.Length : 0;

            // For "Title\n\nBody" IndexOf returns 5, so the body starts at 7, where "Body" begins.
            var paragraph = md.IndexOf("\n\n", prefixEnd, StringComparison.Ordinal);
            if (paragraph >= 0)
            {
                return paragraph + "\n\n".Length;
            }
            return md.Length;
        }

        private static string RedlineKind(Match match)
        {
            // A match carrying both prefix and suffix is reported as move-destination, because the
            // from group is checked first.
            if (match.Groups["from"].Success)
            {
                return "move-destination";
            }
            if (match.Groups["to"].Success)
            {
                return "move-origin";
            }
            // .NET numbers unnamed groups before named ones, so group 1 is the sign; "{-x-}" gives
            // deletion.
            return match.Groups[1].Value == "-" ? "deletion" : "insertion";
        }

        // Strictly increasing queries advance a cursor (O(n) overall); a query
        // below the previous target restarts from the beginning.
        private sealed class CodePointPositions
        {
            private readonly string text;
            private int index;
            private int count;

            public CodePointPositions(string text)
            {
                this.text = text;
            }

            /// <summary>
            /// Counts code points in text[0..target). For "a😀b", Of(3) walks 'a', the high
            /// surrogate and the low surrogate, and returns 2.
            /// </summary>
            public int Of(int target)
            {
                if (target < index)
                {
                    index = 0;
                    count = 0;
                }
                while (index < target)
                {
                    // A low surrogate following a high surrogate completes a
                    // pair already counted at the high surrogate.
                    if (!(char.IsLowSurrogate(text[index]) && index > 0 && char.IsHighSurrogate(text[index - 1])))
                    {
                        count++;
                    }
                    index++;
                }
                return count;
            }
        }
    }

    /// <summary>
    /// Immutable result whose version and offset unit always come from the index constants, while
    /// the length and the ordered entries come from Build.
    /// </summary>
    public sealed class AiRedlineChangeIndexDocument
    {
        private readonly int version;
        private readonly string offsetUnit;
        private readonly int length;
        private readonly IReadOnlyList<AiRedlineChangeIndexEntry> changes;

        public AiRedlineChangeIndexDocument(int length, IReadOnlyList<AiRedlineChangeIndexEntry> changes)
        {
            version = Lornetec.ComparisonData.Reporting.AiRedlineChangeIndex.FormatVersion;
            offsetUnit = Lornetec.ComparisonData.Reporting.AiRedlineChangeIndex.CodePointUnit;
            this.length = length;
            this.changes = changes;
        }

        public int Version => version;
        public string OffsetUnit => offsetUnit;
        public int Length => length;
        public IReadOnlyList<AiRedlineChangeIndexEntry> Changes => changes;
    }

    /// <summary>
    /// One change region: a kind string with start and exclusive end in code points.
    /// </summary>
    public sealed class AiRedlineChangeIndexEntry
    {
        private readonly string kind;
        private readonly int start;
        private readonly int end;

        public AiRedlineChangeIndexEntry(string kind, int start, int end)
        {
            this.kind = kind;
            this.start = start;
            this.end = end;
        }

        public string Kind => kind;
        public int Start => start;
        public int End => end;
    }
}
