/*
 * Rewrites a parsed document tree so that numbered paragraphs carry their list labels, building
 * new immutable records only along paths that changed. Apply walks blocks in document order, going
 * from paragraphs into text boxes, inline shapes, floating anchors and group children, and from
 * tables into cells. Every branch threads one DualCounters instance, so the visiting order is the
 * order in which numbers are assigned. Each paragraph resolves one label against the Current
 * counters from its present numbering and one against the Original counters from its pre-revision
 * numbering. Comparing the two picks plain, inserted, deleted or paired label segments.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Maintains list counters from numbering markup and prepends each list paragraph's label.
/// Counters follow document order per abstract numbering. Both the current label and the
/// original (pre-revision) label are resolved, so tracked numbering changes show as deleted and
/// inserted label segments. Table cells, text boxes, shapes and floating anchors share the
/// same counters.
/// </summary>
internal static class NumberingResolver
{
    /// <summary>
    /// Number of list levels read for each reference; ResolveLabel looks up levels 0 through 8 of
    /// the num so a label can draw on its ancestor levels.
    /// </summary>
    internal const int MaxLevels = 9;

    /// <summary>
    /// Returns the very same list instance when nothing changed, so callers can compare by
    /// reference.
    /// </summary>
    public static IReadOnlyList<DocumentBlock> Apply(
        IReadOnlyList<DocumentBlock> blocks, NumberingDefinitions numbering, List<Diagnostic> diagnostics)
    {
        // Documents without a numbering part can still carry ListNum fields, so keep scanning then.
        if (numbering.IsEmpty && !ContainsListNumField(blocks)) return blocks;

        // One shared store across the whole tree: Original for deleted content, Current for
        // surviving content.
        return ApplyBlocks(blocks, numbering, diagnostics, new DualCounters());
    }

    /// <summary>Scans for ListNum fields, so documents without a numbering part keep their original
    /// instances when they hold none.</summary>
    private static bool ContainsListNumField(IReadOnlyList<DocumentBlock> blocks)
    {
        foreach (DocumentBlock block in blocks)
        {
            switch (block)
            {
                case ParagraphModel paragraph:
                    foreach (Inline inline in paragraph.Inlines)
                    {
                        // One ListNum field start anywhere, including stories nested inside an
                        // inline, is enough to force the full pass.
                        if (inline is FieldStartModel { Kind: FieldKind.ListNum }) return true;
                        foreach (IReadOnlyList<DocumentBlock> story in DocumentTraversal.NestedStories(inline))
                        {
                            if (ContainsListNumField(story)) return true;
                        }
                    }
                    break;
                case TableModel table:
                    foreach (TableRow row in table.Rows)
                    {
                        foreach (TableCell cell in row.Cells)
                        {
                            if (ContainsListNumField(cell.Blocks)) return true;
                        }
                    }
                    break;
            }
        }
        return false;
    }

    /// <summary>
    /// Only paragraphs and tables are rewritten; every other block kind is returned as it is.
    /// </summary>
    private static IReadOnlyList<DocumentBlock> ApplyBlocks(
        IReadOnlyList<DocumentBlock> blocks, NumberingDefinitions numbering,
        List<Diagnostic> diagnostics, DualCounters counters)
        => MapReplacing(blocks, block => block switch
        {
            ParagraphModel paragraph => ApplyParagraph(paragraph, numbering, diagnostics, counters),
            TableModel table => ApplyTable(table, numbering, diagnostics, counters),
            _ => block,
        });

    private static TableModel ApplyTable(
        TableModel table, NumberingDefinitions numbering, List<Diagnostic> diagnostics, DualCounters counters)
    {
        // Cells are visited row by row, in order, with the caller's counters, so a list continues
        // from body text into a table and back out. Each step keeps the old row, cell or table
        // when its children came back as the same instances.
        IReadOnlyList<TableRow> rows = MapReplacing(table.Rows, row =>
        {
            IReadOnlyList<TableCell> cells = MapReplacing(row.Cells, cell =>
            {
                IReadOnlyList<DocumentBlock> newBlocks = ApplyBlocks(cell.Blocks, numbering, diagnostics, counters);
                return ReferenceEquals(newBlocks, cell.Blocks) ? cell : cell with { Blocks = newBlocks };
            });
            return ReferenceEquals(cells, row.Cells) ? row : row with { Cells = cells };
        });
        return ReferenceEquals(rows, table.Rows) ? table : table with { Rows = rows };
    }

    private static ParagraphModel ApplyParagraph(
        ParagraphModel paragraph, NumberingDefinitions numbering, List<Diagnostic> diagnostics, DualCounters counters)
    {
        // The paragraph's own label is counted first so that its step precedes any ListNum field
        // in it, and nested text boxes and shapes are visited last, after their host paragraph.
        ParagraphModel updated = ApplyNumberingLabel(paragraph, numbering, diagnostics, counters);
        // ListNum fields advance the current counters after the paragraph's own label.
        updated = ListNumResolver.ResolveListNumFields(
            updated, numbering, diagnostics, counters.Current);
        return ApplyInlines(updated, numbering, diagnostics, counters);
    }

    private static ParagraphModel ApplyInlines(
        ParagraphModel paragraph, NumberingDefinitions numbering, List<Diagnostic> diagnostics, DualCounters counters)
    {
        IReadOnlyList<Inline> inlines = MapReplacing(
            paragraph.Inlines, inline => ApplyInline(inline, numbering, diagnostics, counters));
        return ReferenceEquals(inlines, paragraph.Inlines) ? paragraph : paragraph with { Inlines = inlines };
    }

    private static Inline ApplyInline(
        Inline inline, NumberingDefinitions numbering, List<Diagnostic> diagnostics, DualCounters counters)
    {
        switch (inline)
        {
            case InlineTextBoxModel textBox:
            {
                IReadOnlyList<DocumentBlock> blocks = ApplyBlocks(textBox.Content.Blocks, numbering, diagnostics, counters);
                return ReferenceEquals(blocks, textBox.Content.Blocks)
                    ? inline
                    : textBox with { Content = textBox.Content with { Blocks = blocks } };
            }
            case InlineShapeModel shape:
            {
                AnchoredObjectContent content = ApplyAnchoredContent(shape.Content, numbering, diagnostics, counters);
                return ReferenceEquals(content, shape.Content) ? inline : shape with { Content = content };
            }
            case FloatingAnchor anchor:
            {
                AnchoredObjectContent content = ApplyAnchoredContent(anchor.Object.Content, numbering, diagnostics, counters);
                return ReferenceEquals(content, anchor.Object.Content)
                    ? inline
                    : anchor with { Object = anchor.Object with { Content = content } };
            }
            default:
                return inline;
        }
    }

    private static AnchoredObjectContent ApplyAnchoredContent(
        AnchoredObjectContent content, NumberingDefinitions numbering, List<Diagnostic> diagnostics, DualCounters counters)
    {
        // Groups recurse into each child, so a text box nested in a group at any depth is still
        // numbered in order.
        switch (content)
        {
            case AnchoredTextBoxContent textBox:
            {
                IReadOnlyList<DocumentBlock> blocks = ApplyBlocks(textBox.Blocks, numbering, diagnostics, counters);
                return ReferenceEquals(blocks, textBox.Blocks) ? content : textBox with { Blocks = blocks };
            }
            case AnchoredGroupContent group:
            {
                IReadOnlyList<GroupChild> children = MapReplacing(group.Children, child =>
                {
                    AnchoredObjectContent childContent = ApplyAnchoredContent(child.Content, numbering, diagnostics, counters);
                    return ReferenceEquals(childContent, child.Content) ? child : child with { Content = childContent };
                });
                return ReferenceEquals(children, group.Children) ? content : group with { Children = children };
            }
            default:
                return content;
        }
    }

    /// <summary>Maps each item, returning the original list instance when no item was replaced.</summary>
    private static IReadOnlyList<T> MapReplacing<T>(IReadOnlyList<T> items, Func<T, T> map)
    {
        // The copy is made lazily. For [a, b, c] where only b maps to b', nothing is allocated at
        // a; at index 1 result becomes [a] and then grows to [a, b', c]. If no item changes,
        // result stays null and the input instance is returned, which the callers' ReferenceEquals
        // checks rely on.
        List<T>? result = null;
        for (var i = 0; i < items.Count; i++)
        {
            T mapped = map(items[i]);
            if (result == null && !ReferenceEquals(mapped, items[i]))
                result = items.Take(i).ToList();
            result?.Add(mapped);
        }
        return result ?? items;
    }

    /// <summary>
    /// Each dimension is resolved whenever the paragraph has a reference for it, even without
    /// tracked changes, so both counter sets advance over unrevised lists; only the comparison
    /// decides which segments appear.
    /// </summary>
    private static ParagraphModel ApplyNumberingLabel(
        ParagraphModel paragraph, NumberingDefinitions numbering, List<Diagnostic> diagnostics, DualCounters counters)
    {
        // Current dimension (surviving text).
        (string? label, NumberingLevel? level) = paragraph.Properties.Numbering is { } reference
            ? ResolveLabel(reference, numbering, counters.Current, diagnostics, paragraph.SourcePath)
            : (null, null);

        // Original dimension (deleted text): a deletion's label uses the pre-edit numbering — the
        // paragraph-properties snapshot's when present; an inserted paragraph mark has none.
        NumberingReference? originalReference = paragraph.Properties.InsertedParagraphMark
            ? null
            : paragraph.Properties.PreviousProperties != null
                ? paragraph.Properties.PreviousProperties.Numbering
                : paragraph.Properties.Numbering;
        (string? originalLabel, NumberingLevel? originalLevel) = originalReference is { } originalRef
            ? ResolveLabel(originalRef, numbering, counters.Original, diagnostics, paragraph.SourcePath, warn: false)
            : (null, null);

        // Neither dimension produced a label, so no number text is shown; at most a suffix is
        // prepended, and otherwise the same paragraph instance is returned.
        if (label == null && originalLabel == null)
        {
            // Numbering that only the previous properties carried keeps its level's suffix.
            if (paragraph.Properties.Numbering is null
                && paragraph.Properties.PreviousProperties?.Numbering is { } lostRef
                && numbering.GetLevel(lostRef.NumId, lostRef.Level) is { } removedLevel)
            {
                return NumberingLabelBuilder.PrependRemovedNumberSuffix(paragraph, removedLevel);
            }
            return paragraph;
        }

        // The paragraph has no current label but had one before, so only the old label is shown,
        // marked deleted with the numbering-change author and date.
        if (label == null && originalLabel != null && originalLevel != null)
        {
            return NumberingLabelBuilder.PrependDeletedNumber(
                paragraph, originalLevel, originalLabel, paragraph.Properties.NumberingChangeAuthor, paragraph.Properties.NumberingChangeDate);
        }

        // Past the two branches above, the current dimension is taken as resolved and its level
        // drives layout.
        NumberingLevel resolvedLevel = level!;
        // Picture bullets take their own path, and the old label is passed along only when it
        // differs from the current one, so an unchanged list shows no deleted segment.
        if (resolvedLevel.PictureBullet != null)
        {
            string? deletedPictureBulletLabel = originalLabel is not null && !string.Equals(originalLabel, label, StringComparison.Ordinal)
                    ? originalLabel
                    : null;
            return NumberingLabelBuilder.PrependPictureBulletLabel(
                paragraph, resolvedLevel, deletedPictureBulletLabel,
                paragraph.Properties.NumberingChangeAuthor, paragraph.Properties.NumberingChangeDate);
        }

        // One deleted segment plus one inserted segment when the label changed.
        var labelSegments = new List<LabelSegment>(2);
        // Segment choice, traced: with no original label (as for an inserted paragraph mark) there
        // is one inserted segment. Original "2." and current "2." give one unrevised segment.
        // Original "2." and current "3." give a deleted "2." followed by an inserted "3.". The
        // comparison is ordinal, so a case difference counts as a change.
        if (originalLabel == null)
            labelSegments.Add(new LabelSegment(
                label, LabelRevision.Inserted,
                paragraph.Properties.MarkInsertionAuthor, paragraph.Properties.MarkInsertionDate));
        else if (string.Equals(originalLabel, label, StringComparison.Ordinal))
            labelSegments.Add(new LabelSegment(label, LabelRevision.None, null, null));
        else
        {
            labelSegments.Add(new LabelSegment(
                originalLabel, LabelRevision.Deleted,
                paragraph.Properties.NumberingChangeAuthor, paragraph.Properties.NumberingChangeDate));
            labelSegments.Add(new LabelSegment(
                label, LabelRevision.Inserted,
                paragraph.Properties.MarkInsertionAuthor, paragraph.Properties.MarkInsertionDate));
        }
        return NumberingLabelBuilder.PrependHangingLabel(
            paragraph, resolvedLevel, labelSegments);
    }

    /// <summary>
    /// Advances the given counter set for one reference and formats its label, returning nulls when
    /// the num and level do not resolve. The Original pass calls with warn off, so an unresolved
    /// reference is reported once rather than once per dimension.
    /// </summary>
    private static (string? Label, NumberingLevel? Level) ResolveLabel(
        NumberingReference reference, NumberingDefinitions numbering,
        NumberingCounters counters, List<Diagnostic> diagnostics, string? sourcePath, bool warn = true)
    {
        if (numbering.GetLevel(reference.NumId, reference.Level) is not { } level)
        {
            if (warn) diagnostics.Add(new Diagnostic(
                "numbering-unresolved", DiagnosticSeverity.Warning,
                $"Paragraph references numbering numId={reference.NumId} ilvl={reference.Level} which could not be resolved.", sourcePath));
            return (null, null);
        }

        var levels = new NumberingLevel?[MaxLevels];
        for (var i = 0; i < levels.Length; i++)
            levels[i] = numbering.GetLevel(reference.NumId, i);

        // Counters are kept per abstract numbering, so nums sharing one continue each other; an
        // unknown num counts on its own.
        int abstractNum = numbering.GetAbstractNumId(reference.NumId) ?? reference.NumId;
        if (!counters.ByAbstract.TryGetValue(abstractNum, out CounterState? state))
            counters.ByAbstract[abstractNum] = state = new CounterState();
        // A start override restarts its level only the first time this num and level pair is met
        // in this counter set. Example: nums 1 and 2 share one abstract list and num 2 overrides
        // level 0. For paragraphs on num 1, num 1, num 2, num 2, the counter restarts before the
        // third paragraph is counted, and the fourth continues from it.
        if (counters.StartedNumLevels.Add((reference.NumId, reference.Level))
            && numbering.HasStartOverride(reference.NumId, reference.Level))
            state.RestartLevel(reference.Level);

        // The rendered number draws on every level's counter in the list hierarchy.
        int[] values = state.Advance(reference.Level, levels);
        return (OrdinalFormatter.BuildLabel(level, levels, values, diagnostics, sourcePath), level);
    }
}
