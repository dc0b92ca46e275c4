/*
 * Rewrites REF, PAGEREF and NOTEREF field spans against a document-wide set of bookmark names.
 * MergeParagraphSpanningReferences walks the blocks and recurses into table cells. It joins
 * consecutive paragraphs that a rewritable field spans, then hands the joined inlines to
 * RewriteCrossReferenceFields. A field pointing at a missing bookmark gets fixed error text, and a
 * PAGEREF gets a "0" run that carries a PageRefDeferral. Every level copies on write and returns
 * the very input instance when nothing changed, which callers detect with ReferenceEquals.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

internal static class FieldReferenceRewriter
{
    /// <summary>
    /// REF and NOTEREF report a missing source; every other kind reaching here, in practice
    /// PAGEREF, reports an undefined bookmark.
    /// </summary>
    private static string MissingReferenceText(FieldKind kind) =>
        kind switch
        {
            FieldKind.Ref or FieldKind.NoteRef => "Error! Reference source not found.",
            _ => "Error! Bookmark not defined."
        };

    /// <summary>
    /// A rewritten span keeps only its field start and field end, with one new run between them, so
    /// any cached result inside is dropped. A REF or NOTEREF whose bookmark exists passes through
    /// untouched.
    /// </summary>
    public static IReadOnlyList<Inline> RewriteCrossReferenceFields(
        IReadOnlyList<Inline> inlines,
        IReadOnlySet<string> bookmarkNames,
        bool? markDirectBold)
    {
        // Stays null until the first rewrite, at which point the untouched prefix is copied with
        // Take(index).
        List<Inline>? rewritten = null;
        for (var index = 0; index < inlines.Count; index++)
        {
            // Rewrite only complete REF/PAGEREF/NOTEREF spans. The bookmark
            // names must already be collected for the whole document.
            if (inlines[index] is not FieldStartModel field
                || field.Kind is not (FieldKind.PageRef or FieldKind.Ref or FieldKind.NoteRef)
                || FieldInstructionParser.ReferenceTarget(field.Instruction) is not { } target
                || FindMatchingFieldEnd(inlines, index) is not { } endIndex)
            {
                // While no rewrite has happened, nothing is added, because the prefix is copied in
                // one step later.
                rewritten?.Add(inlines[index]);
                continue;
            }

            if (!bookmarkNames.Contains(target))
            {
                rewritten ??= inlines.Take(index).ToList();
                rewritten.Add(field);
                rewritten.Add(new TextRun(
                    MissingReferenceText(field.Kind),
                    MissingReferenceProperties(inlines, index, endIndex, field, markDirectBold))
                {
                    SourcePath = field.SourcePath + "/missing-bookmark"
                });
                rewritten.Add(inlines[endIndex]);
                // Jumping to the end index skips the old cached inlines, and the loop increment
                // then moves past the field end.
                index = endIndex;
                continue;
            }

            if (field.Kind == FieldKind.PageRef)
            {
                rewritten ??= inlines.Take(index).ToList();
                rewritten.Add(field);
                // Formatting, revision and bidi scope come from the first text run inside the
                // span, or from the field start when the span holds no text run.
                var renderedField = RenderedReferenceInline(
                    inlines, index, endIndex, field);
                rewritten.Add(new TextRun(
                    "0",
                    ReferenceProperties(renderedField, field))
                {
                    SourcePath = field.SourcePath + "/pageref",
                    PageRef = new PageRefDeferral(target, field.Instruction),
                    Revision = renderedField.Revision,
                    BidiScope = renderedField.BidiScope
                });
                rewritten.Add(inlines[endIndex]);
                index = endIndex;
                continue;
            }

            // Only the field start is copied here; the loop then continues into the field's cached
            // result, which is kept.
            rewritten?.Add(inlines[index]);
        }

        return rewritten ?? inlines;
    }

    // Merge a cross-paragraph field span before field evaluation. A
    // Word field can begin in one paragraph and end in the next.
    public static IReadOnlyList<DocumentBlock> MergeParagraphSpanningReferences(
        IReadOnlyList<DocumentBlock> blocks,
        IReadOnlySet<string> bookmarkNames)
    {
        // Holds a copy only once some block has changed; otherwise the original list is returned.
        List<DocumentBlock>? merged = null;
        for (var index = 0; index < blocks.Count; index++)
        {
            // A table breaks a paragraph run, so a field span is never merged across a table.
            if (blocks[index] is TableModel table)
            {
                var rewritten = PrepareTable(table, bookmarkNames);
                if (!ReferenceEquals(rewritten, table) && merged is null)
                {
                    merged = blocks.Take(index).ToList();
                }
                merged?.Add(rewritten);
                continue;
            }
            if (blocks[index] is not ParagraphModel)
            {
                merged?.Add(blocks[index]);
                continue;
            }
            // Collects a maximal run of adjacent paragraphs; for blocks P, P, T, P the runs are
            // [0..1] and [3..3], with the table in between.
            var runStart = index;
            while (index + 1 < blocks.Count && blocks[index + 1] is ParagraphModel)
            {
                index++;
            }
            var prepared = MergeReferenceRun(blocks, runStart, index, bookmarkNames);
            // Null means the run needed no merge, so its paragraphs are copied as they are, but
            // only once a copy exists.
            if (prepared is null)
            {
                if (merged is not null)
                {
                    for (var copy = runStart; copy <= index; copy++)
                    {
                        merged.Add(blocks[copy]);
                    }
                }
                continue;
            }

            merged ??= blocks.Take(runStart).ToList();
            merged.AddRange(prepared);
        }

        return merged ?? blocks;
    }

    // Table cells hold nested paragraphs, but those nested paragraphs can
    // participate in a field span exactly like a top-level paragraph.
    private static TableModel PrepareTable(
        TableModel table,
        IReadOnlySet<string> bookmarkNames)
    {
        // Rows and cells are copied lazily, as in the block walk, so an unchanged table comes back
        // as the same instance.
        List<TableRow>? rows = null;
        for (var rowIndex = 0; rowIndex < table.Rows.Count; rowIndex++)
        {
            var row = table.Rows[rowIndex];
            List<TableCell>? cells = null;
            for (var cellIndex = 0; cellIndex < row.Cells.Count; cellIndex++)
            {
                var cell = row.Cells[cellIndex];
                var blocks = MergeParagraphSpanningReferences(
                    cell.Blocks, bookmarkNames);
                if (!ReferenceEquals(blocks, cell.Blocks))
                {
                    cells ??= row.Cells.Take(cellIndex).ToList();
                    cells.Add(cell with { Blocks = blocks });
                }
                else
                {
                    cells?.Add(cell);
                }
            }
            if (cells is not null)
            {
                rows ??= table.Rows.Take(rowIndex).ToList();
                rows.Add(row with { Cells = cells });
            }
            else
            {
                rows?.Add(row);
            }
        }

        return rows is null ? table : table with { Rows = rows };
    }

    private static List<DocumentBlock>? MergeReferenceRun(
        IReadOnlyList<DocumentBlock> blocks,
        int start,
        int end,
        IReadOnlySet<string> bookmarkNames)
    {
        // spanEnd[i] holds the furthest paragraph offset reached by a merge-needing field that
        // starts in paragraph i, and begins as i itself.
        var count = end - start + 1;
        var spanEnd = new int[count];
        for (var index = 0; index < count; index++)
        {
            spanEnd[index] = index;
        }

        // Starts and ends are matched with a stack, so nested fields pair innermost first. An end
        // arriving with an empty stack is ignored by the failed TryPop.
        var openFields = new Stack<(int Paragraph, bool Merge)>();
        var merged = false;
        for (var offset = 0; offset < count; offset++)
        {
            var paragraph = (ParagraphModel)blocks[start + offset];
            foreach (var inline in paragraph.Inlines)
            {
                if (inline is FieldStartModel field)
                {
                    openFields.Push((
                        offset,
                        NeedsParagraphMerge(field, bookmarkNames)));
                    continue;
                }
                // An end is skipped when the stack is empty, when its field needs no merge, or
                // when the field started in the same paragraph.
                if (inline is not FieldEndModel
                    || !openFields.TryPop(out var span)
                    || !span.Merge
                    || span.Paragraph == offset)
                {
                    continue;
                }

                spanEnd[span.Paragraph] = Math.Max(
                    spanEnd[span.Paragraph], offset);
                merged = true;
            }
        }

        if (!merged)
        {
            return null;
        }

        var rewritten = new List<DocumentBlock>();
        // The inner loop re-reads furthest as it grows, so chained spans join into one component.
        // With spanEnd [1,3,2,3], offset 0 reaches 1, then 3, and paragraphs 0–3 merge into one.
        for (var offset = 0; offset < count;)
        {
            var furthest = spanEnd[offset];
            for (var candidate = offset; candidate <= furthest; candidate++)
            {
                furthest = Math.Max(furthest, spanEnd[candidate]);
            }

            // A paragraph touched by no spanning field is kept as is, even though the run as a
            // whole gets a new list.
            if (furthest == offset)
            {
                rewritten.Add(blocks[start + offset]);
                offset++;
                continue;
            }

            // All paragraphs in the component are merged into the first
            // paragraph.
            var first = (ParagraphModel)blocks[start + offset];
            var inlines = new List<Inline>();
            for (var copy = offset; copy <= furthest; copy++)
            {
                inlines.AddRange(
                    ((ParagraphModel)blocks[start + copy]).Inlines);
            }
            // The merged inlines now hold each field's start and end together, so the rewrite can
            // match them.
            rewritten.Add(first with
            {
                Inlines = RewriteCrossReferenceFields(
                    inlines, bookmarkNames, first.MarkDirectBold)
            });
            offset = furthest + 1;
        }
        return rewritten;
    }

    private static bool NeedsParagraphMerge(
        FieldStartModel field,
        IReadOnlySet<string> bookmarkNames)
    {
        // A PAGEREF is always rewritten, so its span must always sit in one paragraph.
        if (field.Kind == FieldKind.PageRef)
        {
            return true;
        }
        // Fields of any other kind are never rewritten and never force a merge.
        if (field.Kind is not (FieldKind.Ref or FieldKind.NoteRef))
        {
            return false;
        }
        var target = FieldInstructionParser.ReferenceTarget(field.Instruction);
        // A REF whose bookmark exists keeps its cached result, so only spans
        // that get rewritten need to share one paragraph.
        return target is null || !bookmarkNames.Contains(target);
    }

    private static RunProperties MissingReferenceProperties(
        IReadOnlyList<Inline> inlines,
        int startIndex,
        int endIndex,
        FieldStartModel field,
        bool? markDirectBold)
    {
        // When the paragraph gives no direct bold setting, the error text defaults to bold.
        // Underline is removed and colour set to black in either case.
        var bold = markDirectBold ?? true;
        for (var index = startIndex + 1; index < endIndex; index++)
        {
            if (inlines[index] is TextRun text)
            {
                var properties = text.Properties with
                {
                    Bold = bold,
                    Underline = UnderlineStyle.None,
                    Color = ColorRgb.Black,
                };
                return properties;
            }
        }

        var fallback = field.Properties with
        {
            Bold = bold,
            Underline = UnderlineStyle.None,
            Color = ColorRgb.Black,
        };
        return fallback;
    }

    private static Inline RenderedReferenceInline(
        IReadOnlyList<Inline> inlines,
        int startIndex,
        int endIndex,
        FieldStartModel field)
    {
        for (var index = startIndex + 1; index < endIndex; index++)
        {
            if (inlines[index] is TextRun text)
            {
                return text;
            }
        }
        return field;
    }

    private static RunProperties ReferenceProperties(
        Inline rendered,
        FieldStartModel field) =>
        rendered is TextRun text
            ? text.Properties
            : field.Properties;

    /// <summary>
    /// Counts nested starts, so the first end seen at depth zero belongs to this field. For Start,
    /// End, End after the field, the inner pair balances and the second End is returned. Null is
    /// returned for an unclosed field, and the caller then leaves it unchanged.
    /// </summary>
    private static int? FindMatchingFieldEnd(
        IReadOnlyList<Inline> inlines,
        int startIndex)
    {
        var nesting = 0;
        for (var index = startIndex + 1; index < inlines.Count; index++)
        {
            switch (inlines[index])
            {
                case FieldStartModel:
                    nesting++;
                    break;
                case FieldEndModel when nesting == 0:
                    return index;
                case FieldEndModel:
                    nesting--;
                    break;
            }
        }
        return null;
    }
}
