/*
 * Builds the YAML front matter that heads an AI-ready redline. It holds the document names, the
 * reported-change scope, the generation time, the notation legend and fixed limitations. Build
 * writes these fields in a fixed order between two Fence lines and embeds SyntaxLegend as an
 * indented literal block. Document names pass through EscapeYaml so they stay valid inside
 * double-quoted scalars. The class holds no state, so its methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Lornetec.ComparisonData.Reporting
{
    public static class AiRedlinePreamble
    {
        /// <summary>
        /// Written as the first and the last line of the preamble, so the block is delimited the
        /// way YAML front matter is.
        /// </summary>
        internal const string Fence = "---";

        /// <summary>
        /// Each entry becomes one line of the syntax block scalar. An entry must hold no line
        /// break, or the unindented continuation would end the literal block early.
        /// </summary>
        public static readonly IReadOnlyList<string> SyntaxLegend = new[]
        {
            "{-deleted text-}  {+inserted text+}",
            "{-text-} [<<moved-to<<]  text moved away from here; [>>moved-from>>] {+text+}  it arrives here",
            "{-text {-cut-} text-} / {+text {+added+} text+}  an edit made to the text as it moved is marked inside the moved span",
            "[image] [image added] [image removed] [image replaced]  an image; [image: alt text]  any of those markers carries the image's alt text after a colon; [image replaced: {-old-}{+new+}]  alt text changed",
            "[link text](URL)  a hyperlink, its text bound to the target it carries; (#name)  a target inside the document; [link text]({-old-}{+new+})  the target changed under unchanged text; a link wholly added or removed sits inside a change span; [link](URL)  a hyperlink that displayed no text of its own",
            "[field NAME] value [/field]  a field and the value it displayed, e.g. [field PAGE] 4 [/field], [field NUMPAGES] 12 [/field], [field DATE] 1 January 2024 [/field]; [unresolved]  in place of a value the comparison did not carry",
            "[field REF → target] text [/field] / [field PAGEREF → target] page [/field]  a cross-reference field, naming the bookmark it resolves against",
            "[field REF → target (broken)]  reference target found in neither document version; the same suffix follows a hyperlink, as [link text](#name) (broken). No suffix means at least one version holds the target, not that the revised version does",
            "[content-control NAME]  content control, whose content follows it; [content-control NAME (placeholder)]  the control still shows its prompt text, not authored content",
            "[bookmark: name]  a bookmark carried into a change; unchanged bookmarks are not shown",
            "[reflects heading edit]  closes a table-of-contents entry whose changes are the ones its target heading carries, not a further edit",
            "[^fn1] / [^en1]  footnote/endnote reference; the note's body follows the paragraph its reference sits in, as [^fn1]: body; [content not captured]  the body of a referenced note the comparison did not carry",
            "[c1]  comment anchor; the thread follows the paragraph the anchor sits in, as [c1] author (date): body, replies indented with ↳; [resolved]  after the author/date of a comment marked resolved",
            "[comment added] [comment removed]  prefix a comment whose body is entirely new or entirely deleted",
            "[table] … [/table]  table; one row per line as | cell | cell |; <br>  paragraph break inside a cell; the body of a note or comment anchored inside a table follows [/table]",
            "[spans N]  the cell holding it covers N grid columns; the N-1 empty cells that follow are those columns",
            "[row added] [row removed] [cell added] [cell removed] [table added] [table removed]  table structure changes",
            "[column added] [column removed]  after [table]: every row of the table gained or lost a cell in the same column",
            "[TOC] … [/TOC]  table of contents",
            "[... N characters unchanged ...]  unchanged text condensed (only in very large documents)",
            "\\  escapes literal document text that would otherwise read as notation: \\{- \\[table] \\]( \\( \\| \\<br> \\## \\--- are those characters, not markers; \\\\  a literal backslash",
        };

        /// <summary>
        /// Neither wording holds a quote or a backslash, so either can go into a double-quoted YAML
        /// value without escaping.
        /// </summary>
        public static string ScopeLabel(bool includeAllChanges)
        {
            return includeAllChanges ? "All changes" : "Matching filters";
        }

        public static string Build(string originalName, string revisedName, string reportedChangesLabel, DateTime generatedAtUtc)
        {
            var sb = new StringBuilder();
            sb.AppendLine(Fence);
            sb.AppendLine("# AI-READY REDLINE");

            // A null name drops its key entirely, while an empty string still writes the key with
            // an empty quoted value.
            if (originalName != null)
            {
                sb.AppendLine("original_document: \"" + EscapeYaml(originalName) + "\"");
            }

            if (revisedName != null)
            {
                sb.AppendLine("revised_document: \"" + EscapeYaml(revisedName) + "\"");
            }
            sb.AppendLine("reported_changes: \"" + reportedChangesLabel + "\"");
            // The format appends a literal Z without converting the value, so the caller must pass
            // a time already in UTC. InvariantCulture keeps the digits and separators the same in
            // every culture.
            sb.AppendLine("generated_at: \"" + generatedAtUtc.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) + "\"");
            // The pipe opens a literal block scalar, so every following line indented by two
            // spaces belongs to it. YAML leaves the legend's braces, brackets and backslashes
            // uninterpreted there.
            sb.AppendLine("syntax: |");

            foreach (var line in SyntaxLegend)
            {
                sb.AppendLine("  " + line);
            }

            sb.AppendLine("limitations: \"Style-based tables of contents are not detected; formatting-only changes are not shown; a link whose text spans paragraphs is not bound to its target; headers and footers are not included.\"");
            sb.AppendLine(Fence);
            // The blank line separates the closing fence from whatever the caller appends after
            // the preamble.
            sb.AppendLine();

            return sb.ToString();
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped; in the other order, the backslash
        /// added before each quote would itself be doubled. Example: a"b\c becomes a\"b\\c, which a
        /// double-quoted YAML scalar reads back as the original. Build calls it only on non-null
        /// names.
        /// </summary>
        internal static string EscapeYaml(string value)
        {
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
