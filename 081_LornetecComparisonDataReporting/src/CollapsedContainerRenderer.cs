using System.Collections.Generic;
using System.Text;
using Lornetec.ComparisonData.Reporting.Model;

namespace Lornetec.ComparisonData.Reporting
{
    /// <summary>
    /// Emits a collapsed rendering of a table, row, cell or content container that one operation changes as a whole.
    /// </summary>
    /// <remarks>
    /// Inserted containers are wrapped in <c>{+</c>/<c>+}</c> and deleted ones in <c>{-</c>/<c>-}</c>. Tables, rows and
    /// cells are prefixed with their <c>[table added]</c> / <c>[table removed]</c> style skeletons. A filtered deletion
    /// emits nothing but advances the sink past the container.
    /// </remarks>
    internal static class CollapsedContainerRenderer
    {
        private static string BuildTableText(ReportToken table, RenderContext context, HashSet<string> visited, RenderRole role)
        {
            var rows = new List<string>();
            foreach (var row in DescendantTokens(table, "table-row", context, visited))
            {
                var text = RenderRow(row, context, visited, role);
                // Empty rows are dropped so the joined table text has no blank lines.
                if (text.Length > 0) rows.Add(text);
            }
            return string.Join("\n", rows);
        }

        /// <summary>Renders one row as a Markdown-table line.</summary>
        /// <remarks>
        /// The first cell is preceded by empty columns up to its column index (a missing index counts as 0), and a cell
        /// spanning several columns is followed by an empty column for each extra column it spans.
        /// </remarks>
        private static string RenderRow(ReportToken row, RenderContext context, HashSet<string> visited, RenderRole role)
        {
            var result = new StringBuilder("|");
            var first = true;
            foreach (var cell in DescendantTokens(row, "table-cell", context, visited))
            {
                if (first)
                {
                    // Only the first cell is shifted by its column index; later cells follow on
                    // directly. A cell at index 2 gives "| | | text |".
                    for (var i = 0; i < (cell.ColumnIndex ?? 0); i++) result.Append(" |");
                }
                first = false;
                var span = AiRedlineTokenMarkers.EffectiveSpan(cell.GridSpan);
                result.Append(' ').Append(MarkSpan(RenderCell(cell, context, visited, role), span)).Append(" |");
                // Each extra spanned column adds one empty column, so a span of 3 gives "| text
                // [span] | | |".
                for (var i = 1; i < span; i++) result.Append(" |");
            }
            // A row with no cells yields an empty string, which BuildTableText then drops.
            return first ? string.Empty : result.ToString();
        }

        /// <summary>Renders one cell's content; a nested table is framed on the same line with <c>&lt;br&gt;</c> separators.</summary>
        private static string RenderCell(ReportToken cell, RenderContext context, HashSet<string> visited, RenderRole role)
        {
            var scope = new RenderScope(context, inCell: true, role);
            var result = new StringBuilder();
            foreach (var child in DirectChildTokens(cell, context, visited))
            {
                AppendClippedChild(child, context, visited, scope, result);
            }
            return CollapseCellLineBreaks(result.ToString());
        }

        /// <summary>Renders a container's descendants and trims the result.</summary>
        private static string RenderCellToken(ReportToken token, RenderContext context, HashSet<string> visited, RenderScope scope)
        {
            var result = new StringBuilder();
            foreach (var child in DirectChildTokens(token, context, visited))
            {
                AppendClippedChild(child, context, visited, scope, result);
            }
            return result.ToString().Trim();
        }

        private static void AppendClippedChild(ReportToken child, RenderContext context, HashSet<string> visited, RenderScope scope, StringBuilder result)
        {
            // A nested table's children are rendered through BuildTableText and are not walked
            // again below.
            if (child.Kind == "table")
            {
                var flattened = BuildTableText(child, context, visited, scope.Role);
                // A nested table is flattened onto one line with br separators, because a newline
                // would end the Markdown row of the enclosing table.
                result.Append("[table]").Append("<br>").Append(flattened.Replace("\n", "<br>")).Append("<br>").Append("[/table]");
                return;
            }
            MarkerEscape.AppendEmission(result, AiRedlineTokenMarkers.RenderToken(child, scope));
            foreach (var child2 in DirectChildTokens(child, context, visited))
            {
                AppendClippedChild(child2, context, visited, scope, result);
            }
        }

        /// <summary>
        /// Yields the tokens of <paramref name="kind"/> below <paramref name="parent"/>, descending through any child that
        /// itself holds children of that kind.
        /// </summary>
        private static IEnumerable<ReportToken> DescendantTokens(ReportToken parent, string kind, RenderContext context, HashSet<string> visited)
        {
            foreach (var child in DirectChildTokens(parent, context, visited))
            {
                // A child that holds tokens of the wanted kind is treated as a wrapper and
                // descended into; a child without them is yielded as is, even when its kind
                // differs.
                if (!HasChildOfKind(child, kind, context))
                {
                    yield return child;
                    continue;
                }
                foreach (var descendant in DescendantTokens(child, kind, context, visited))
                {
                    yield return descendant;
                }
            }
        }

        private static bool HasChildOfKind(ReportToken token, string kind, RenderContext context)
        {
            // A token of the wanted kind is never a wrapper, so a nested table's rows stay inside
            // its cell and are not pulled up into the outer table.
            if (token.Kind == kind || token.ChildTokenIds == null) return false;
            foreach (var id in token.ChildTokenIds)
            {
                if (context.Resolve(id)?.Kind == kind) return true;
            }
            return false;
        }

        /// <summary>Yields the resolvable, not yet visited children of a token, skipping the operations' own tokens.</summary>
        private static IEnumerable<ReportToken> DirectChildTokens(ReportToken token, RenderContext context, HashSet<string> visited)
        {
            if (token.ChildTokenIds == null) yield break;
            foreach (var id in token.ChildTokenIds)
            {
                // The shared visited set means a token reached once is never rendered again
                // anywhere in this container, and the operation's own tokens are left to their own
                // operations.
                if (string.IsNullOrEmpty(id) || context.OperationTokenIds.Contains(id) || !visited.Add(id)) continue;
                var child = context.Resolve(id);
                if (child != null) yield return child;
            }
        }

        /// <summary>
        /// Strips the line breaks at the ends of a cell's rendered content.
        /// Only the ends of the whole content are cleaned: a mid-content container keeps its line breaks.
        /// </summary>
        private static string CollapseCellLineBreaks(string content)
        {
            var text = content.Trim();
            bool progress;
            // The loop repeats until neither end changes, so stacked breaks such as "<br>
            // <br>text<br>" are all stripped.
            do
            {
                progress = false;
                if (text.StartsWith("<br>", System.StringComparison.Ordinal))
                {
                    text = text.Substring("<br>".Length).TrimStart();
                    progress = true;
                }
                if (AiRedlineTokenMarkers.EndsWithCellLineBreak(text))
                {
                    text = text.Substring(0, text.Length - "<br>".Length).TrimEnd();
                    progress = true;
                }
            }
            while (progress);
            return text;
        }

        /// <summary>
        /// The operation's container when the owning change touches a whole container span, or null when the change stays
        /// at cell (or inline) level. Deletion markup keeps its original token id, insertion markup its token id in the
        /// modified document.
        /// </summary>
        internal static ReportToken GetCollapsedContainer(ReportOperation op, RenderContext context)
        {
            // Deleted markup lives in the original document and inserted markup in the modified
            // one; any other kind of operation never collapses.
            var ownerId = op.Kind switch
            {
                "deletion" => op.TokenId?.Original,
                "insertion" => op.TokenId?.Modified,
                _ => null,
            };
            var owner = ownerId != null ? context.Resolve(ownerId) : null;
            return owner != null && IsTransparentContainer(owner) ? owner : null;
        }

        private static bool IsTransparentContainer(ReportToken token) =>
            AiRedlineTokenMarkers.TableContainerKinds.Contains(token.Kind)
            || AiRedlineTokenMarkers.InlineContainerKinds.Contains(token.Kind)
            || token.Kind == "table-of-contents";

        /// <summary>Emits one collapsed container in place of the changed run.</summary>
        internal static void AppendCollapsedContainer(ReportOperation op, ReportToken container, RenderContext context, bool isFiltered, RenderSink sink)
        {
            var isDeletion = op.Kind == "deletion";
            // A filtered deletion keeps only the skeleton position, so nothing is rendered for it.
            var clipToSkeleton = isDeletion && isFiltered;
            // A clipped cell is advanced as a plain container, not as a cell.
            var isCell = container.Kind == "table-cell" && !clipToSkeleton;

            // The sink is advanced before the early return so that even a filtered deletion moves
            // it past the container. No paragraph id is given in that case.
            sink.Advance(context.ContainerPath(container, isCell), clipToSkeleton ? null : context.ParagraphIdOf(container));

            if (clipToSkeleton)
            {
                return;
            }

            // Cell changes are noted only for unfiltered operations, so filtered ones never count
            // as proposed edits.
            if (container.Kind == "table-cell" && !isFiltered)
            {
                sink.NoteCellChange(container.ColumnIndex, isDeletion);
            }

            var role = isFiltered ? RenderRole.Matched
                : isDeletion ? RenderRole.Deleted
                : RenderRole.Inserted;
            var isToc = AiRedlineTokenMarkers.IsTocContainer(container);
            // A table of contents is written on its own line even though it is an inline container
            // kind; cells are always inline.
            var inline = container.Kind == "table-cell" || (AiRedlineTokenMarkers.InlineContainerKinds.Contains(container.Kind) && !isToc);
            // The container's own id is marked visited up front so that a child referring back to
            // it is not rendered inside itself.
            var visited = new HashSet<string> { container.Id };
            var text = container.Kind switch
            {
                "table" => BuildTableText(container, context, visited, role),
                "table-row" => RenderRow(container, context, visited, role),
                "table-cell" => RenderCell(container, context, visited, role),
                _ => RenderCellToken(container, context, visited, new RenderScope(context, sink.InCell, role, inLinkText: sink.InLinkText || AiRedlineTokenMarkers.IsHyperlink(container))),
            };

            if (isFiltered)
            {
                // Filtered output gets no insert or delete markers; the container is shown as
                // original text.
                AppendMarked(MarkCollapsedSpan(container, SpanBody(container, text, context, sink.InCell), isCell, sink), inline, sink);
            }
            else
            {
                var inner = MarkCollapsedSpan(container, isToc ? FrameToc(text) : Body(container, text, isDeletion, context, sink.InCell), isCell, sink);
                AppendMarked(isDeletion ? "{-" + inner + "-}" : "{+" + inner + "+}", inline, sink);
            }
        }

        /// <summary>Marks a collapsed cell's text with its column span.</summary>
        private static string MarkCollapsedSpan(ReportToken container, string inner, bool isCell, RenderSink sink)
        {
            if (!isCell) return inner;
            // The sink is told a span annotation was written, including for single-column cells
            // that MarkSpan leaves unchanged.
            sink.MarkSpanAnnotated();
            return MarkSpan(inner, AiRedlineTokenMarkers.EffectiveSpan(container.GridSpan));
        }

        /// <summary><paramref name="span"/> 1 returns <paramref name="inner"/> unchanged.</summary>
        private static string MarkSpan(string inner, int span) =>
            span == 1 ? inner : inner.Length == 0 ? AiRedlineTokenMarkers.SpanAnnotation(span) : inner + " " + AiRedlineTokenMarkers.SpanAnnotation(span);

        /// <summary>Wraps a table of contents' rendered body in its frame.</summary>
        private static string FrameToc(string text) => text.Length == 0 ? "[TOC][/TOC]" : $"[TOC]\n{text}\n[/TOC]";

        /// <summary>
        /// Filtered body: a table of contents keeps its frame, an inline frame its construct and a placeholder control its
        /// skeleton marker; any other container stays as rendered.
        /// </summary>
        private static string SpanBody(ReportToken container, string text, RenderContext context, bool inCell)
        {
            if (AiRedlineTokenMarkers.IsTocContainer(container))
            {
                // An empty filtered table of contents disappears entirely, whereas the unfiltered
                // FrameToc still writes an empty frame.
                return text.Length == 0 ? string.Empty : FrameToc(text);
            }
            if (AiRedlineTokenMarkers.IsInlineFrameContainer(container))
            {
                return FrameInline(container, text, context, inCell);
            }
            if (!AiRedlineTokenMarkers.IsPlaceholderControl(container))
            {
                return text;
            }
            var skeleton = AiRedlineTokenMarkers.ContentControlMarker(container.Label, isPlaceholder: true, inCell);
            // An empty placeholder keeps its skeleton marker so its position stays visible.
            return text.Length == 0 ? skeleton : skeleton + " " + text;
        }

        /// <summary>
        /// Frames an inline-frame container. A hyperlink becomes the link construct <c>[<i>display</i>](url)</c>; every other
        /// inline frame is a field frame opened with its marker and closed with <c>[/field]</c>.
        /// </summary>
        private static string FrameInline(ReportToken container, string text, RenderContext context, bool inCell)
        {
            if (AiRedlineTokenMarkers.IsHyperlink(container))
            {
                return AiRedlineTokenMarkers.MarkdownLink(
                    text,
                    AiRedlineTokenMarkers.LinkTarget(container, inCell),
                    AiRedlineTokenMarkers.BrokenNote(container, context));
            }

            var open = AiRedlineTokenMarkers.FieldOpen(container, context, inCell);
            return text.Length == 0 ? open + " [/field]" : open + " " + text + " [/field]";
        }

        /// <summary>Unfiltered body: an inline frame keeps its construct; any other container is prefixed with its skeleton.</summary>
        private static string Body(ReportToken container, string text, bool isDeletion, RenderContext context, bool inCell)
        {
            if (AiRedlineTokenMarkers.IsInlineFrameContainer(container))
            {
                return FrameInline(container, text, context, inCell);
            }
            var skeleton = CollapsedSkeleton(container, isDeletion, inCell);
            // A table body starts on the line after its skeleton so its rows line up; other
            // containers follow on the same line.
            var separator = container.Kind == "table" ? "\n" : " ";
            return text.Length == 0 ? skeleton : skeleton + separator + text;
        }

        private static void AppendMarked(string marked, bool inline, RenderSink sink)
        {
            // Empty markup is never written, so the sink does not get a blank line.
            if (marked.Length == 0) return;
            if (inline)
            {
                sink.Append(marked);
            }
            else
            {
                sink.AppendLine(marked);
            }
        }

        private static string CollapsedSkeleton(ReportToken container, bool isDeletion, bool inCell)
        {
            return container.Kind switch
            {
                "table" => isDeletion ? "[table removed]" : "[table added]",
                "table-row" => isDeletion ? "[row removed]" : "[row added]",
                "table-cell" => isDeletion ? "[cell removed]" : "[cell added]",
                _ => AiRedlineTokenMarkers.ContentControlMarker(container.Label, container.IsPlaceholder ?? false, inCell),
            };
        }
    }
}
