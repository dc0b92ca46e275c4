using System;
using System.Collections.Generic;
using System.Globalization;
using Lornetec.ComparisonData.Reporting.Model;

namespace Lornetec.ComparisonData.Reporting
{
    /// <summary>
    /// The fixed wording of the markers the token renderer writes inline,
    /// and the token kinds they are chosen by.
    /// </summary>
    internal static class AiRedlineTokenMarkers
    {
        /// <summary>
        /// Kinds whose Value is document text, escaped before output; a token of these kinds
        /// without a value falls through to the break switch and renders nothing.
        /// </summary>
        private static readonly HashSet<string> s_characterKinds = new HashSet<string> { "text", "text-meta-formula", "text-meta-slide-note", "symbol", "numbering" };

        /// <summary>
        /// Table structure kinds and their fixed wording.
        /// </summary>
        internal const string TableKind = "table";
        internal const string TableRowKind = "table-row";
        internal const string TableCellKind = "table-cell";
        internal const string ParagraphKind = "paragraph";
        internal static readonly HashSet<string> TableContainerKinds = new HashSet<string> { TableKind, TableRowKind, TableCellKind };

        /// <summary>
        /// Kinds rendered inline as markers or as frames around their content.
        /// </summary>
        internal const string ImageKind = "image";
        internal const string HyperlinkExternalKind = "hyperlink-external";
        internal const string HyperlinkInternalKind = "hyperlink-internal";
        internal const string PageReferenceKind = "page-reference";
        internal const string DynamicContentKind = "dynamic-content";
        internal const string TableOfContentsKind = "table-of-contents";
        internal const string PageNumberKind = "page-number";
        internal const string PageCountKind = "page-count";
        internal const string CommentAnchorKind = "comment-anchor";
        internal const string BookmarkKind = "bookmark";
        internal static readonly HashSet<string> InlineContainerKinds = new HashSet<string>
        {
            HyperlinkExternalKind, HyperlinkInternalKind, PageReferenceKind, DynamicContentKind
        };

        /// <summary>
        /// Content-control names recognised as content controls even when the
        /// token does not flag itself as one: Word's watermark and cover-page
        /// controls.
        /// </summary>
        private static readonly HashSet<string> s_furnitureControlNames = new HashSet<string> { "waterMark", "coverPage" };

        /// <summary>
        /// An empty containment path, for content that sits in no container.
        /// </summary>
        internal static readonly IReadOnlyList<ReportToken> EmptyContainerPath = Array.Empty<ReportToken>();

        /// <summary>
        /// How a line, paragraph or column break reads inside a table cell,
        /// where a real line break would end the table row.
        /// </summary>
        internal const string CellLineBreak = "<br>";
        internal const string TableOpen = "[table]";
        internal const string TableClose = "[/table]";
        internal const string PadCell = " |";
        internal const string TocOpen = "[TOC]";
        internal const string TocClose = "[/TOC]";
        internal const string FieldClose = "[/field]";
        internal const string FootnoteMarkerPrefix = "fn";
        internal const string EndnoteMarkerPrefix = "en";
        internal const string PageFieldName = "PAGE";
        internal const string PageCountFieldName = "NUMPAGES";
        internal const string EmptyLinkLabel = "link";
        internal const string ImageReplacedLabel = "image replaced";

        private const string ReferenceLabelPrefix = "Reference: ";
        private const string InternalLinkPrefix = "#";
        private const string BrokenNoteText = " (broken)";

        /// <summary>
        /// Whether a rendered cell-text fragment ends with a cell line break,
        /// as opposed to the same characters escaped as literal document text.
        /// </summary>
        internal static bool EndsWithCellLineBreak(string text)
        {
            // A trailing "\<br>" is literal document text escaped by MarkerEscape, not a cell line
            // break, so it must not count as one.
            return text.EndsWith(CellLineBreak, StringComparison.Ordinal) && !text.EndsWith("\\" + CellLineBreak, StringComparison.Ordinal);
        }

        /// <summary>
        /// A table of contents is either its own kind or a dynamic-content
        /// token labelled "tableOfContents".
        /// </summary>
        internal static bool IsTocContainer(ReportToken token)
        {
            // A TOC wins over every other dynamic-content reading: IsContentControl and
            // IsFieldContainer both exclude it first.
            return token.Kind == TableOfContentsKind || (token.Kind == DynamicContentKind && token.Label == "tableOfContents");
        }

        /// <summary>
        /// A dynamic-content token, other than a table of contents, that is
        /// flagged as a content control or carries a known control name.
        /// </summary>
        internal static bool IsContentControl(ReportToken token)
        {
            // A null label is mapped to empty so the set lookup never receives null.
            return token.Kind == DynamicContentKind && !IsTocContainer(token) && (token.IsContentControl == true || s_furnitureControlNames.Contains(token.Label ?? string.Empty));
        }

        /// <summary>
        /// A page reference, or a dynamic-content token whose label marks it
        /// as a reference field.
        /// </summary>
        internal static bool IsCrossReferenceField(ReportToken token)
        {
            return token.Kind == PageReferenceKind || (token.Kind == DynamicContentKind && IsReferenceField(token.Label));
        }

        /// <summary>
        /// A content control still showing its prompt text rather than
        /// anything a writer authored.
        /// </summary>
        internal static bool IsPlaceholderControl(ReportToken token)
        {
            return token.IsPlaceholder == true && IsContentControl(token);
        }

        /// <summary>
        /// A page reference, or a dynamic-content token that is neither a
        /// table of contents nor a content control.
        /// </summary>
        internal static bool IsFieldContainer(ReportToken token)
        {
            // Every dynamic-content token that is not a TOC or a content control is treated as a
            // field, so an unrecognised label still renders as "[field LABEL]".
            return token.Kind == PageReferenceKind || (token.Kind == DynamicContentKind && !IsTocContainer(token) && !IsContentControl(token));
        }

        /// <summary>
        /// A frame written as inline notation: a hyperlink or a field.
        /// </summary>
        internal static bool IsInlineFrameContainer(ReportToken token)
        {
            return IsHyperlink(token) || IsFieldContainer(token);
        }

        /// <summary>
        /// The pinned content-control notation: the control's display label
        /// (which may be empty — the marker still opens, reading bare), then
        /// " (placeholder)" when its text is still the template's own prompt.
        /// </summary>
        internal static string ContentControlMarker(string label, bool isPlaceholder, bool inCell)
        {
            var payload = MarkerEscape.EscapeBracketPayload(label ?? string.Empty, inCell);
            if (isPlaceholder)
            {
                // A placeholder control with no label still reads "[content-control
                // (placeholder)]", keeping the marker recognisable.
                payload = payload.Length == 0 ? "(placeholder)" : payload + " (placeholder)";
            }

            return payload.Length == 0 ? "[content-control]" : "[content-control " + payload + "]";
        }

        internal static bool IsHyperlink(ReportToken token)
        {
            return token.Kind == HyperlinkExternalKind || token.Kind == HyperlinkInternalKind;
        }

        /// <summary>
        /// A frame whose children read top-down: a table, row, or cell, a
        /// table of contents, or an inline frame.
        /// </summary>
        internal static bool IsStackContainer(ReportToken token)
        {
            return TableContainerKinds.Contains(token.Kind) || IsTocContainer(token) || IsInlineFrameContainer(token);
        }

        /// <summary>
        /// A frame that starts a stack of its own: a table, a table of
        /// contents, or an inline frame.
        /// </summary>
        internal static bool IsRootStackContainer(ReportToken token)
        {
            return token.Kind == TableKind || IsTocContainer(token) || IsInlineFrameContainer(token);
        }

        internal static int EffectiveSpan(int? gridSpan)
        {
            // A missing, zero or negative grid span counts as one column.
            return gridSpan != null && gridSpan.GetValueOrDefault() > 1 ? gridSpan.GetValueOrDefault() : 1;
        }

        internal static string SpanAnnotation(int span)
        {
            return "[spans " + span.ToString(CultureInfo.InvariantCulture) + "]";
        }

        /// <summary>
        /// The marker or text a token renders as inline; null where the token
        /// adds nothing of its own.
        /// </summary>
        internal static string RenderToken(ReportToken token, RenderScope scope)
        {
            switch (token.Kind)
            {
                case "footnote-reference":
                    // A reference with no id is still shown as "[^fn?]" but requests no body
                    // entry, since there is nothing to look it up by.
                    return NoteMarker(FootnoteMarkerPrefix, token.NoteId, scope.Context);
                case "endnote-reference":
                    return NoteMarker(EndnoteMarkerPrefix, token.NoteId, scope.Context);
                case ImageKind:
                    return ImageMarker(token, scope);
                case PageNumberKind:
                    return FieldValueMarker(PageFieldName, token.PageNumber);
                case PageCountKind:
                    return FieldValueMarker(PageCountFieldName, token.PageCount);
                case CommentAnchorKind:
                    return CommentAnchorMarker(token, scope.Context);
                case TableOfContentsKind:
                    // The TOC kind renders nothing itself; its [TOC] frame is written by the
                    // container handling.
                    return null;
                case BookmarkKind:
                    return BookmarkMarker(token, scope);
                case HyperlinkExternalKind:
                case HyperlinkInternalKind:
                case PageReferenceKind:
                case DynamicContentKind:
                    return ContainerPrefix(token, scope.InCell);
                default:
                    return RenderLeafToken(token, scope);
            }
        }

        /// <summary>
        /// A bookmark's marker, shown only within a change and only when the
        /// bookmark has a name.
        /// </summary>
        private static string BookmarkMarker(ReportToken token, RenderScope scope)
        {
            // Unchanged bookmarks are dropped so only bookmarks carried into a change appear, as
            // the legend promises.
            return scope.Role != RenderRole.Matched && !string.IsNullOrEmpty(token.Label)
                ? "[bookmark: " + MarkerEscape.EscapeBracketPayload(token.Label, scope.InCell) + "] "
                : null;
        }

        private static string NoteMarker(string prefix, string noteId, RenderContext context)
        {
            if (noteId != null)
            {
                context.RequestEntry(AiRedlineEntries.NoteEntryKey(prefix, noteId));
            }

            return "[^" + prefix + (noteId ?? "?") + "]";
        }

        private static string CommentAnchorMarker(ReportToken token, RenderContext context)
        {
            // An anchor without an id writes nothing, so it neither consumes a comment number nor
            // requests a thread entry.
            if (string.IsNullOrEmpty(token.CommentId))
            {
                return null;
            }

            // The number is taken before the entry is requested, keeping numbering in the order
            // anchors first appear.
            var marker = CommentReference(context.CommentNumber(token.CommentId));
            context.RequestEntry(AiRedlineEntries.CommentEntryKey(token.CommentId));
            return marker;
        }

        /// <summary>
        /// The in-change reference marker naming the same comment's thread
        /// entry; wording pinned by the catalogue.
        /// </summary>
        internal static string CommentReference(int number)
        {
            return "[c" + number.ToString(CultureInfo.InvariantCulture) + "]";
        }

        /// <summary>
        /// A page-number or page-count field with the value it displayed, or
        /// [unresolved] where the comparison carried none.
        /// </summary>
        private static string FieldValueMarker(string fieldName, int? value)
        {
            return "[field " + fieldName + "] " + (value?.ToString(CultureInfo.InvariantCulture) ?? "[unresolved]") + " " + FieldClose;
        }

        private static string FieldInstructionTerm(ReportToken token)
        {
            switch (token.Kind)
            {
                case PageReferenceKind:
                    return "PAGEREF";
                case DynamicContentKind:
                    // A reference label "Reference: X" reads as term REF with target X; any other
                    // label is written as the term itself.
                    return IsReferenceField(token.Label) ? "REF" : token.Label;
                default:
                    return token.Label;
            }
        }

        private static string FieldInstructionTarget(ReportToken token)
        {
            switch (token.Kind)
            {
                case PageReferenceKind:
                    return token.Link;
                case DynamicContentKind:
                    // Substring is safe only because IsReferenceField has just confirmed the
                    // prefix.
                    return IsReferenceField(token.Label) ? token.Label.Substring(ReferenceLabelPrefix.Length) : null;
                default:
                    return null;
            }
        }

        internal static string FieldOpen(ReportToken token, RenderContext context, bool inCell)
        {
            var sb = new System.Text.StringBuilder("[field");
            var term = MarkerEscape.EscapeBracketPayload(FieldInstructionTerm(token) ?? string.Empty, inCell);
            if (term.Length > 0)
            {
                sb.Append(' ').Append(term);
            }
            var target = FieldInstructionTarget(token);
            if (!string.IsNullOrEmpty(target))
            {
                sb.Append(" → ").Append(MarkerEscape.EscapeBracketPayload(target, inCell));
            }

            // The broken note goes inside the bracket, as in "[field REF → target (broken)]".
            return sb.Append(BrokenNote(token, context)).Append(']').ToString();
        }

        internal static string MarkdownLink(string text, string target, string brokenNote)
        {
            // An empty display text becomes "link", so the markdown never reads "[](...)".
            return "[" + (text.Length == 0 ? EmptyLinkLabel : text) + "](" + target + ")" + brokenNote;
        }

        /// <summary>
        /// A placeholder control's marker precedes its container's content;
        /// any other container adds nothing of its own here.
        /// </summary>
        internal static string ContainerPrefix(ReportToken token, bool inCell)
        {
            return token.Kind == DynamicContentKind && IsPlaceholderControl(token)
                ? ContentControlMarker(token.Label, isPlaceholder: true, inCell: inCell) + " "
                : null;
        }

        private static string CrossReferenceTarget(ReportToken token)
        {
            switch (token.Kind)
            {
                case HyperlinkInternalKind:
                case PageReferenceKind:
                    return token.Link;
                case DynamicContentKind:
                    return IsReferenceField(token.Label) ? token.Label.Substring(ReferenceLabelPrefix.Length) : null;
                default:
                    return null;
            }
        }

        internal static string BrokenNote(ReportToken token, RenderContext context)
        {
            // Kinds without a cross-reference target pass null, which the context decides on;
            // external hyperlinks are never checked here.
            return context.IsBrokenTarget(CrossReferenceTarget(token)) ? BrokenNoteText : string.Empty;
        }

        internal static string LinkTarget(ReportToken token, bool inCell)
        {
            // Internal targets gain "#" so they read as "(#name)" and differ from external URLs.
            var raw = (token.Kind == HyperlinkInternalKind ? InternalLinkPrefix : string.Empty) + (token.Link ?? string.Empty);
            return MarkerEscape.EscapeLinkTarget(raw, inCell);
        }

        internal static bool IsReferenceField(string label)
        {
            return label != null && label.StartsWith(ReferenceLabelPrefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// Content carried verbatim, every break rendered inline as its own
        /// marker; every other kind returns null.
        /// </summary>
        private static string RenderLeafToken(ReportToken token, RenderScope scope)
        {
            var inCell = scope.InCell;
            if (s_characterKinds.Contains(token.Kind) && token.HasValue)
            {
                return MarkerEscape.EscapeText(token.Value, inCell, scope.InLinkText);
            }

            switch (token.Kind)
            {
                case "break-paragraph":
                    // Inside a cell every break becomes <br>, because a real newline would end the
                    // table row.
                    return inCell ? CellLineBreak : "\n\n";
                case "break-line":
                    return inCell ? CellLineBreak : "\n";
                case "break-column":
                    return inCell ? CellLineBreak : "\n\n";
                case "break-page":
                    // Page breaks are dropped: they carry no text and the redline has no page
                    // notion.
                    return null;
                case "tab":
                    return "\t";
                case "softHyphen":
                    return "\u00AD";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Collapses every line break, together with the whitespace around it,
        /// to a single space and trims the ends.
        /// </summary>
        internal static string Flatten(string text)
        {
            // Used on alt text so a multi-line caption fits inside one bracket marker.
            return System.Text.RegularExpressions.Regex.Replace(text, @"\s*[\r\n]\s*", " ").Trim();
        }

        private static string ImageMarker(ReportToken token, RenderScope scope)
        {
            string verb;
            switch (scope.Role)
            {
                case RenderRole.Inserted:
                    verb = "image added";
                    break;
                case RenderRole.Deleted:
                    verb = "image removed";
                    break;
                default:
                    verb = ImageKind;
                    break;
            }

            var payload = AltTextPayload(token, scope.InCell);
            return payload == null ? "[" + verb + "]" : "[" + verb + ": " + payload + "]";
        }

        /// <summary>
        /// A label that is really the image's own file name or path identifies
        /// nothing a reader can use, so only genuine captions survive. Cut at 80
        /// characters (one fewer where the cut would split a surrogate pair) so
        /// an unusually long caption cannot dominate the report.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex s_filenameLabelPattern = new System.Text.RegularExpressions.Regex(
            @"^(?:cid:.*|[A-Za-z]:\\.*|\\\\.*|page\d+image\d+|\S+\.(?:png|jpe?g|gif|bmp|tiff?|emf|wmf|svg|webp))$",
            System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase,
            MarkerEscape.MatchTimeout);

        internal static string AltTextPayload(ReportToken token, bool inCell)
        {
            // Blank labels give a bare marker such as "[image]" rather than an empty payload.
            if (string.IsNullOrWhiteSpace(token.Label))
            {
                return null;
            }

            var text = Flatten(token.Label);
            // File names and paths are dropped as captions, e.g. "photo.PNG" or "C:\img\a.jpg"
            // give no payload.
            if (s_filenameLabelPattern.IsMatch(text))
            {
                return null;
            }

            if (text.Length > 80)
            {
                // If character 79 starts a surrogate pair, the cut is at 79 so the pair is not
                // split; a 100-character caption becomes 80 characters plus the ellipsis.
                var cutBefore = char.IsHighSurrogate(text[79]) ? 79 : 80;
                text = text.Substring(0, cutBefore) + "…";
            }

            return MarkerEscape.EscapeBracketPayload(text, inCell);
        }
    }
}
