/*
 * Projects a compare result onto the compared document's body by changing that body in place.
 * Project first builds lookups: left units keyed by source paragraph, style and table-property
 * sources, and pure text-box figures. It then plans one action per paragraph group and applies the
 * actions in group order. While it applies them, two anchors are carried along, the last projected
 * source paragraph and the last inserted element, together with a per-table row cursor; these
 * decide where right-only content lands. A last pass converts table rows whose marks are all of
 * one kind into structure-row marks, so it must run after every insertion.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Model;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Projects a layout-agnostic compare result onto a compared document's own <c>w:body</c>.
/// Matched paragraphs get their content replaced with tracked revision markup, left-only
/// paragraphs are struck, and right-only paragraphs, tables, rows and figures are inserted
/// in source order via the shared <see cref="RevisionMarkupFactory"/>.
/// </summary>
internal sealed class RevisionProjector
{
    /// <summary>
    /// Shared by the three insertion projectors built in each Project call, and used directly for
    /// replacement content and structure marks.
    /// </summary>
    private readonly RevisionMarkupFactory _runs;
    private readonly MediaImporter _media;
    private readonly LayoutAgnosticOrientation _orientation;
    /// <summary>
    /// Passed unchanged to the inserted-paragraph and inserted-figure projectors.
    /// </summary>
    private readonly bool _structureFromPdf;

    public RevisionProjector(
        DocxCompareConfigHelper configHelper,
        LayoutAgnosticOrientation orientation,
        MediaImporter media,
        bool structureFromPdf = false,
        MoveMap moveMap = null,
        Lornetec.Docx.Compare.Diff.SpecialHandling.IgnoredAffixTagger affixTagger = null)
    {
        // The factory is built once, so the move map and affix tagger given here apply to every
        // Project call on this instance.
        _runs = new RevisionMarkupFactory(configHelper, orientation, media, moveMap, affixTagger);
        _media = media;
        _orientation = orientation;
        _structureFromPdf = structureFromPdf;
    }

    public void Project(ComparedParagraphSequence sequence, XElement body)
    {
        // The style source map serves both the inserted-paragraph and inserted-figure projectors.
        var styleSources = new ParagraphStyleSourceMap(sequence, _media.Styles);
        // Left units keyed by their source paragraph.
        var leftBySource = sequence.Groups
            .SelectMany(g => g.Left)
            .Where(unit => unit.SourceParagraph is not null)
            .GroupBy(unit => unit.SourceParagraph.AssertNotNull())
            .ToDictionary(group => group.Key, group => group.First());

        // The table-property source map is used only by the inserted-table projector.
        var tableSources = new TablePropertySourceMap(sequence);

        // The leftBySource map handed over here keeps only the first left unit when several units
        // share one source paragraph, because of the GroupBy followed by First.
        var inserted = new InsertedParagraphProjector(_runs, styleSources, _structureFromPdf, leftBySource);
        var insertedTables = new InsertedTableProjector(_runs, inserted, tableSources, _media);
        var insertedFigures = new InsertedFigureProjector(_runs, _media, styleSources, _structureFromPdf);

        // Pure figures are found before any markup changes; the results are read only when
        // right-only content is inserted into the body.
        var (figuresByUnit, coveredUnits) = DetectPureFigures(sequence.Groups);

        // The whole plan is built before any change, because a new-table run can claim later
        // groups, which must then be skipped.
        var plan = BuildPlan(sequence.Groups, DetectTableScopedUnitKeys(sequence));

        BuildTrackedStructure(plan, sequence.Groups, body, insertedTables, insertedFigures, leftBySource, figuresByUnit, coveredUnits);

        // This must come last: it classifies rows by the ins and del markup that the steps above
        // produced.
        StripUnrepresentedStructureRows(body);
    }

    /// <summary>
    /// Builds the projection plan. Each group gets one action; consecutive right-only groups
    /// that together form a whole new table are collected into the first one's action and the
    /// absorbed groups are skipped.
    /// </summary>
    private static ProjectionPlan BuildPlan(
        IReadOnlyList<ParagraphGroup> groups,
        IReadOnlySet<string> tableScopedUnitKeys)
    {
        // Actions are indexed like groups, so the apply pass can use the same index to look ahead
        // for the next source paragraph.
        var actions = new ProjectionAction[groups.Count];
        // One SkipAction instance is shared by every skipped slot.
        var skip = new SkipAction();
        // Holds indices claimed by an earlier whole-new-table run; CollectNewTableRun only adds
        // indices after the current one, so this check at the loop top catches them.
        var absorbed = new HashSet<int>();

        for (var index = 0; index < groups.Count; index++)
        {
            if (absorbed.Contains(index))
            {
                actions[index] = skip;
                continue;
            }

            var group = groups[index];
            // The order of the tests matters. Both sides non-empty means a replacement, left only
            // means a strike. For a right-only group, All returns true on an empty list, so a
            // group with no units on either side is also skipped here, as is a group of comments
            // only.
            if (group.Left.Count > 0 && group.Right.Count > 0)
                actions[index] = new ReplaceInPlaceAction(group);
            else if (group.Left.Count > 0)
                actions[index] = new StrikeStructureAction(group);
            else if (group.Right.All(u => u.Kind == OutOfLineKind.Comment))
                actions[index] = skip;
            else if (IsWholeNewTableInsertion(group.Right, tableScopedUnitKeys))
                actions[index] = new InsertNewTableAction(CollectNewTableRun(groups, index, tableScopedUnitKeys, absorbed));
            else
            {
                // A right-only table fragment that is not a whole new table is tied to a table on
                // the structure side through a nearby matched group, if one exists.
                var structureTableKey = AlignedStructureTableKey(groups, index);
                if (structureTableKey is not null)
                    actions[index] = new InsertIntoStructureTableAction(structureTableKey, group.Right);
                else
                    actions[index] = new InsertBodyAction(group);
            }
        }

        return new ProjectionPlan(actions);
    }

    /// <summary>
    /// Applies the plan in source order. Right-only content is placed after the latest projected
    /// paragraph (or the latest insertion), or before the next surviving source paragraph.
    /// Rows for a table that exists on the structure side are inserted after that table's
    /// current row.
    /// </summary>
    private void BuildTrackedStructure(
        ProjectionPlan plan,
        IReadOnlyList<ParagraphGroup> groups,
        XElement body,
        InsertedTableProjector tables,
        InsertedFigureProjector figures,
        IReadOnlyDictionary<XElement, ParagraphUnit> leftBySource,
        IReadOnlyDictionary<ParagraphUnit, IReadOnlyList<XElement>> figuresByUnit,
        IReadOnlySet<ParagraphUnit> coveredUnits)
    {
        // previousParagraph is the last in-line source paragraph that was projected, and
        // lastInserted is the last element an insertion returned; LaterAnchor picks between them.
        XElement previousParagraph = null;
        XElement lastInserted = null;

        // For each structure-side table key this holds the row after which new rows go, and
        // whether that row already counts as tracked.
        var structureRows = new Dictionary<string, (XElement row, bool tracked)>();
        // Each table starts from its first row with tracked set to false; replacements and
        // insertions move the cursor forward.
        foreach (var (tableKey, table) in ResolveTableKeyElements(leftBySource))
        {
            var firstRow = table.Elements(W.tr).FirstOrDefault();
            if (firstRow is not null)
                structureRows[tableKey] = (firstRow, false);
        }

        for (var index = 0; index < plan.Actions.Count; index++)
        {
            switch (plan.Actions[index])
            {
                case SkipAction:
                    continue;

                case ReplaceInPlaceAction replace:
                    // Replacement only rewrites existing paragraphs; it does not touch
                    // lastInserted.
                    ProjectReplacement(replace.Group, tables);

                    // When the group's left units are all out of line, the earlier anchor stays.
                    previousParagraph = LastInlineParagraph(replace.Group.Left) ?? previousParagraph;

                    // The row cursor for that table moves to the row of the last replaced table
                    // paragraph and is flagged as tracked.
                    if (LastTableRow(replace.Group.Left) is { TableKey: { } replacedTableKey, Row: { } replacedRow })
                        structureRows[replacedTableKey] = (replacedRow, true);

                    continue;

                case StrikeStructureAction strike:
                    foreach (var unit in strike.Group.Left)
                    {
                        // Diagram units are neither struck nor used as an anchor.
                        if (unit.Kind == OutOfLineKind.Diagram)
                            continue;

                        // MarkStructureOnly leaves whitespace-only paragraphs unchanged, but such
                        // a paragraph still becomes the anchor below.
                        MarkStructureOnly(unit);
                        if (!unit.IsOutOfLine)
                            previousParagraph = unit.SourceParagraph;
                    }

                    continue;

                case InsertNewTableAction newTable:
                {
                    // The before-anchor is the next in-line left paragraph in any later group,
                    // lifted to its body-level element, so content never lands inside that
                    // paragraph's table.
                    var attachNext = NextSourceParagraph(groups.Skip(index + 1));
                    var after = LaterAnchor(previousParagraph, lastInserted);
                    var before = BodyLevelElement(attachNext);
                    // With nothing projected yet and no later source paragraph, the insertion goes
                    // at the body end, see AppendTarget.
                    if (after is null && before is null)
                        before = AppendTarget(body);

                    // When the insertion returns null, the previous insertion stays the anchor.
                    lastInserted = tables.InsertUnitsPreservingTables(newTable.Run, after, before, true) ?? lastInserted;
                    continue;
                }

                case InsertIntoStructureTableAction structure:
                {
                    // A table key without a resolved table element, meaning no left paragraph of
                    // it lies inside a w:tbl, falls through to plain body insertion.
                    if (structureRows.TryGetValue(structure.StructureTableKey, out var structureRow))
                    {
                        var insertedRow = tables.InsertRowsAtRow(
                            structure.Right, structureRow.row, structureRow.tracked);

                        // Later rows for the same table go after the row just inserted, which
                        // keeps their source order.
                        if (insertedRow is not null)
                            structureRows[structure.StructureTableKey] = (insertedRow, true);

                        continue;
                    }

                    lastInserted = InsertRight(structure.Right, index) ?? lastInserted;
                    continue;
                }

                case InsertBodyAction bodyInsert:
                    lastInserted = InsertRight(bodyInsert.Group.Right, index) ?? lastInserted;
                    continue;
            }
        }

        // This local function reads the current previousParagraph and lastInserted values captured
        // from the loop, so its result depends on how far the loop has gone.
        XElement InsertRight(IReadOnlyList<ParagraphUnit> right, int index)
        {
            var attachNext = NextSourceParagraph(groups.Skip(index + 1));
            var after = LaterAnchor(previousParagraph, lastInserted);
            var before = BodyLevelElement(attachNext);
            if (after is null && before is null)
                before = AppendTarget(body);

            // Fast path: when no unit hosts a pure figure and none is a covered text box, all
            // units go in as one batch.
            if (!right.Any(figuresByUnit.ContainsKey) && !right.Any(coveredUnits.Contains))
                return tables.InsertRightOnlyUnits(right, after, before);

            return InsertBetween(right, after, before, tables, figures, figuresByUnit, coveredUnits, previousParagraph);
        }
    }

    /// <summary>
    /// Right-only paragraphs hosting a text-box figure whose text-box paragraphs are all
    /// right-only too. Such a figure is inserted as a whole; its text-box paragraphs are
    /// reported as covered so they are not inserted a second time.
    /// </summary>
    private static (IReadOnlyDictionary<ParagraphUnit, IReadOnlyList<XElement>> FiguresByUnit,
        IReadOnlySet<ParagraphUnit> CoveredUnits)
        DetectPureFigures(IReadOnlyList<ParagraphGroup> groups)
    {
        // Reference equality is used, so units and elements are matched by identity only.
        var figuresByUnit = new Dictionary<ParagraphUnit, IReadOnlyList<XElement>>(
            ReferenceEqualityComparer.Instance);
        var covered = new HashSet<ParagraphUnit>(ReferenceEqualityComparer.Instance);
        // Right units from groups with both sides are never figure hosts, and any owned text box
        // among them disqualifies the figure.
        var matchedUnits = new HashSet<ParagraphUnit>(
            groups.Where(g => g.Left.Count > 0 && g.Right.Count > 0)
                .SelectMany(g => g.Right),
            ReferenceEqualityComparer.Instance);
        var rightUnits = groups.SelectMany(g => g.Right).ToList();
        var textBoxUnits = rightUnits.Where(u => u.Kind == OutOfLineKind.TextBox && u.SourceParagraph is not null).ToList();

        var candidateFigures = new Dictionary<ParagraphUnit, IReadOnlyList<XElement>>(
            ReferenceEqualityComparer.Instance);
        // Maps each candidate drawing or pict element back to its host unit, so a text-box
        // paragraph can find its owner by walking its ancestors.
        var unitByFigure =
            new Dictionary<IReadOnlyXElement, ParagraphUnit>(ReferenceEqualityComparer.Instance);
        foreach (var unit in rightUnits)
        {
            var paragraph = unit.SourceParagraph;
            if (paragraph is null || matchedUnits.Contains(unit))
                continue;

            // Only drawing and pict elements that pass IsOwnImage become candidates; a unit with
            // none is not a figure host.
            var candidates = paragraph.Descendants(W.drawing, W.pict).Where(IsOwnImage).ToList();
            if (candidates.Count == 0)
                continue;

            candidateFigures[unit] = candidates;
            foreach (var figure in candidates)
                unitByFigure[figure] = unit;
        }

        var textBoxesByOwner =
            new Dictionary<ParagraphUnit, List<ParagraphUnit>>(ReferenceEqualityComparer.Instance);
        foreach (var textBox in textBoxUnits)
        {
            // The owner is the nearest candidate figure element among the text-box paragraph's
            // ancestors, since Ancestors walks outward; text boxes outside every candidate are
            // ignored.
            var owner = textBox.SourceParagraph.AssertNotNull()
                .Ancestors()
                .Select(ancestor => unitByFigure.TryGetValue(ancestor, out var found) ? found : null)
                .FirstOrDefault(found => found is not null);
            if (owner is null)
                continue;

            if (!textBoxesByOwner.TryGetValue(owner, out var group))
                textBoxesByOwner[owner] = group = [];

            group.Add(textBox);
        }

        foreach (var (unit, figures) in candidateFigures)
        {
            // A figure qualifies only if it owns at least one text box and none of them is
            // matched. Example: host A owns right-only B and C, so A maps to its figures and B and
            // C are covered; if C were matched, A would not qualify and B and C would be inserted
            // as usual.
            if (textBoxesByOwner.TryGetValue(unit, out var ownedTextBoxes) &&
                !ownedTextBoxes.Any(matchedUnits.Contains))
            {
                figuresByUnit[unit] = figures;
                foreach (var child in ownedTextBoxes)
                    covered.Add(child);
            }
        }

        return (figuresByUnit, covered);
    }

    /// <summary>
    /// Drawings nested in text-box content are rejected, so only outer figures count, and each must
    /// have both a text box and its own image according to ImageEmbeds.
    /// </summary>
    private static bool IsOwnImage(IReadOnlyXElement element)
    {
        if (element.Name != W.drawing && element.Name != W.pict)
            return false;

        if (element.Ancestors().Any(ancestor => ancestor.Name == W.txbxContent))
            return false;

        return ImageEmbeds.HasTextBox(element) && ImageEmbeds.HasOwnImage(element);
    }

    private static XElement InsertBetween(IReadOnlyList<ParagraphUnit> right, XElement anchor, XElement anchorNext,
        InsertedTableProjector tables, InsertedFigureProjector figures,
        IReadOnlyDictionary<ParagraphUnit, IReadOnlyList<XElement>> figuresByUnit,
        IReadOnlySet<ParagraphUnit> coveredUnits, XElement previousParagraph)
    {
        // Units are walked in order, and the ordinary ones are batched; the batch is flushed
        // before each figure so that document order is kept, and covered units are dropped.
        XElement inserted = null;
        var unabsorbed = new List<ParagraphUnit>();

        foreach (var unit in right)
        {
            if (coveredUnits.Contains(unit))
                continue;

            if (figuresByUnit.TryGetValue(unit, out var figureElements))
            {
                FlushRun();
                inserted = figures.InsertFigure(unit, figureElements, DeterminePreviousAnchor(), anchorNext);
                continue;
            }

            unabsorbed.Add(unit);
        }

        FlushRun();
        return inserted;

        // The first insertion uses the given anchor; after that, the later of the captured
        // previousParagraph and the last insertion is used.
        XElement DeterminePreviousAnchor() => inserted is null ? anchor : LaterAnchor(previousParagraph, inserted);

        void FlushRun()
        {
            if (unabsorbed.Count == 0)
                return;

            // If the batch inserts nothing, the last inserted element stays the anchor.
            inserted = tables.InsertRightOnlyUnits(unabsorbed, DeterminePreviousAnchor(), anchorNext) ?? inserted;
            unabsorbed.Clear();
        }
    }

    /// <summary>The later of the body-level element of <paramref name="previous"/> and <paramref name="inserted"/>.</summary>
    private static XElement LaterAnchor(XElement previous, XElement inserted)
    {
        // previous is lifted to its body level, so a paragraph inside a table becomes that table.
        // inserted wins when previous is null or its body-level element is not after inserted
        // according to IsAfter.
        var previousAnchor = BodyLevelElement(previous);
        if (inserted is not null && (previousAnchor is null || !previousAnchor.IsAfter(inserted)))
            return inserted;

        return previousAnchor;
    }

    private static string AlignedStructureTableKey(IReadOnlyList<ParagraphGroup> groups,
        int currentIndex)
    {
        var right = groups[currentIndex].Right;
        // Every right unit must sit in a table cell, and all of them in one table key; otherwise
        // there is no structure table to target.
        if (right.Count == 0 || right.Any(unit => unit.TableCell is null))
            return null;

        var rightKey = right[0].TableCell.TableKey;
        if (right.Any(unit => unit.TableCell.TableKey != rightKey))
            return null;

        // Nearby groups are searched outward. The first matched group that puts any right unit in
        // the same right table, and that has a left unit in a table, supplies its left table key.
        foreach (var index in DistanceOrder(currentIndex, groups.Count))
        {
            var candidate = groups[index];
            if (candidate.Left.Count == 0 || candidate.Right.Count == 0)
                continue;

            if (candidate.Right.All(unit => unit.TableCell?.TableKey != rightKey))
                continue;

            var leftKey = candidate.Left
                .Select(unit => unit.TableCell?.TableKey)
                .FirstOrDefault(key => key is not null);
            if (leftKey is not null)
                return leftKey;
        }

        return null;
    }

    /// <summary>Indices around <paramref name="index"/>, nearest first, the earlier one before the later one.</summary>
    private static IEnumerable<int> DistanceOrder(int index, int count)
    {
        // For example, index 5 and count 8 give 4, 6, 3, 7, 2, 1, 0; the loop ends once both sides
        // are out of range.
        for (var distance = 1; index - distance >= 0 || index + distance < count; distance++)
        {
            if (index - distance >= 0)
                yield return index - distance;

            if (index + distance < count)
                yield return index + distance;
        }
    }

    private static IReadOnlyDictionary<string, XElement> ResolveTableKeyElements(
        IReadOnlyDictionary<XElement, ParagraphUnit> leftBySource)
    {
        // Only the first table element met for each key is kept; keys whose paragraphs have no
        // w:tbl ancestor are left out.
        var mapping = new Dictionary<string, XElement>();
        foreach (var (paragraph, unit) in leftBySource)
        {
            var location = unit.TableCell;
            if (location is null || mapping.ContainsKey(location.TableKey))
                continue;

            // The nearest w:tbl ancestor is used, which for a nested table is the innermost one.
            var table = paragraph.Ancestors().FirstOrDefault(a => a.Name == W.tbl);
            if (table is not null)
                mapping[location.TableKey] = table;
        }

        return mapping;
    }

    /// <summary>The table key and row of the last in-line table paragraph of <paramref name="units"/>.</summary>
    private static (string TableKey, XElement Row)? LastTableRow(IReadOnlyList<ParagraphUnit> units)
    {
        // The list is walked backwards, skipping units that are out of line, not in a table,
        // sourceless, or not under a w:tr.
        for (var index = units.Count - 1; index >= 0; index--)
        {
            var unit = units[index];
            if (unit.IsOutOfLine)
                continue;

            var cell = unit.TableCell;
            if (cell is null)
                continue;

            var paragraph = unit.SourceParagraph;
            if (paragraph is null)
                continue;

            var row = paragraph.Ancestors().FirstOrDefault(a => a.Name == W.tr);
            if (row is not null)
                return (cell.TableKey, row);
        }

        return null;
    }

    /// <summary>Table keys of right units in groups that have both sides.</summary>
    private static IReadOnlySet<string> DetectTableScopedUnitKeys(ComparedParagraphSequence sequence)
    {
        // A table key that shows up on the right of a matched group already partly exists, so
        // right-only units of that table are never treated as a whole new table.
        return sequence.Groups
            .Where(g => g.Left.Count > 0 && g.Right.Count > 0)
            .SelectMany(g => g.Right)
            .Select(unit => unit.TableCell?.TableKey)
            .WhereNotNull()
            .ToHashSet();
    }

    private static bool IsWholeNewTableInsertion(IReadOnlyList<ParagraphUnit> units, IReadOnlySet<string> tableScopedUnitKeys)
    {
        // An empty list is rejected; every unit needs a table cell and a source paragraph.
        if (units.Count == 0 || units.Any(u => u.TableCell is null || u.SourceParagraph is null))
            return false;

        var tableKey = units[0].TableCell.TableKey;
        return units.All(u => u.TableCell.TableKey == tableKey) && !tableScopedUnitKeys.Contains(tableKey);
    }

    private static IReadOnlyList<ParagraphUnit> CollectNewTableRun(
        IReadOnlyList<ParagraphGroup> groups,
        int index,
        IReadOnlySet<string> tableScopedUnitKeys,
        HashSet<int> absorbed)
    {
        // The caller has already checked this group with IsWholeNewTableInsertion, so
        // Right[0].TableCell is not null.
        var tableKey = groups[index].Right[0].TableCell.TableKey;
        var run = new List<ParagraphUnit>(groups[index].Right);
        for (var next = index + 1; next < groups.Count; next++)
        {
            var group = groups[next];
            // Groups without right units are passed over but not absorbed, so they still get their
            // own actions and do not break the run.
            if (group.Right.Count == 0)
                continue;

            // The run stops at the first right-bearing group that is not a whole-new insertion of
            // the same table.
            if (!IsWholeNewTableInsertion(group.Right, tableScopedUnitKeys) ||
                group.Right[0].TableCell.TableKey != tableKey)
                break;

            run.AddRange(group.Right);
            absorbed.Add(next);
        }

        return run;
    }

    /// <summary>The ancestor-or-self of <paramref name="element"/> that is a direct child of <c>w:body</c>, else the element itself.</summary>
    private static XElement BodyLevelElement(XElement element)
    {
        var bodyLevel = element?.AncestorsAndSelf()
            .FirstOrDefault(x => x.Parent is not null && x.Parent.Name == W.body);
        // A null element gives null; an element not under a w:body, for example a detached one,
        // comes back unchanged.
        return bodyLevel ?? element;
    }

    /// <summary>
    /// Marks table rows whose tracked content is only an insertion (or only a deletion) as
    /// inserted (or deleted) structure rows, depending on which side is the structure side.
    /// </summary>
    private void StripUnrepresentedStructureRows(XElement body)
    {
        // The rows are snapshotted with ToArray because ConvertRowForStructureSide changes the
        // tree during the loop.
        foreach (var row in body.Descendants(W.tr).ToArray())
        {
            // The mark kind that gets converted depends on which side supplies the structure.
            if (_orientation.StructureIsModified
                ? IsInsertOnlyStructureMark(row)
                : IsDeleteOnlyStructureMark(row))
            {
                ConvertRowForStructureSide(row);
            }
        }
    }

    /// <summary>A row whose markable content is deleted text only.</summary>
    private static bool IsDeleteOnlyStructureMark(XElement row)
    {
        // A row with both inserted and deleted text is not delete-only and keeps its run-level
        // markup.
        var (hasDelText, hasInsText, hasOtherContent) = ClassifyStructureRowMarks(row);
        // A row with no markable content, where all three flags are false, counts as neither.
        return hasDelText && !hasInsText && !hasOtherContent;
    }

    /// <summary>A row whose markable content is inserted text only.</summary>
    private static bool IsInsertOnlyStructureMark(XElement row)
    {
        var (hasDelText, hasInsText, hasOtherContent) = ClassifyStructureRowMarks(row);
        return hasInsText && !hasDelText && !hasOtherContent;
    }

    private static (bool hasDelText, bool hasInsText, bool hasOtherContent) ClassifyStructureRowMarks(XElement row)
    {
        var hasDelText = false;
        var hasInsText = false;
        var hasOtherContent = false;

        // Markable content means non-empty w:t or w:delText, or any drawing or pict.
        foreach (var node in row.Descendants().Where(HasOwnMarkableContent))
        {
            // Deletion is checked first, so text that sits under both w:ins and w:del counts as
            // deleted; a drawing outside ins and del counts as other content.
            if (node.Name == W.delText || HasAncestor(node, W.del))
                hasDelText = true;
            else if (HasAncestor(node, W.ins))
                hasInsText = true;
            else
                hasOtherContent = true;
        }

        return (hasDelText, hasInsText, hasOtherContent);
    }

    private static bool HasOwnMarkableContent(XElement element)
    {
        if ((element.Name == W.t || element.Name == W.delText) &&
            !string.IsNullOrEmpty(element.Value))
        {
            return true;
        }

        return element.Name == W.drawing || element.Name == W.pict;
    }

    private static bool HasAncestor(XElement element, XName name) =>
        element.Ancestors().Any(ancestor => ancestor.Name == name);

    private void ConvertRowForStructureSide(XElement row)
    {
        // Existing w:ins and w:del row marks are removed before one structure mark is added, so
        // each row ends with exactly one.
        var trPr = row.GetOrCreateElementInWmlOrder(W.trPr, W.CT_Row);
        trPr.Elements(W.del).Remove();
        trPr.Elements(W.ins).Remove();
        trPr.Add(_runs.CreateStructureRowMark());

        foreach (var cell in row.Elements(W.tc))
        {
            // A missing w:tcPr is created detached; the Parent check below adds it as the cell's
            // first child only in that case.
            var cellProperties = cell.Element(W.tcPr) ?? new XElement(W.tcPr);
            cellProperties.Elements(W.cellDel).Remove();
            cellProperties.Elements(W.cellIns).Remove();
            cellProperties.Add(_runs.CreateStructureCellMark());

            if (cellProperties.Parent is null)
                cell.AddFirst(cellProperties);
        }
    }

    /// <summary>The last paragraph directly in the body, or a new empty one placed before the body's <c>w:sectPr</c>.</summary>
    private static XElement AppendTarget(XElement body)
    {
        // This returns the last w:p that is a direct body child, even when a table follows it.
        var lastParagraph = body.Elements(W.p).LastOrDefault();
        if (lastParagraph is not null)
            return lastParagraph;

        // The new paragraph goes before w:sectPr because the section properties must stay the last
        // body child in WordprocessingML.
        var paragraph = new XElement(W.p);
        var sectPr = body.Elements(W.sectPr).FirstOrDefault();
        if (sectPr is not null)
            sectPr.AddBeforeSelf(paragraph);
        else
            body.Add(paragraph);

        return paragraph;
    }

    private void ProjectReplacement(ParagraphGroup group, InsertedTableProjector tables)
    {
        // Diagrams are removed from both sides; if that leaves no left units, the group's right
        // content is not projected at all.
        var left = group.Left.Where(unit => unit.Kind != OutOfLineKind.Diagram).ToList();
        if (left.Count == 0)
            return;

        var right = group.Right.Where(unit => unit.Kind != OutOfLineKind.Diagram).ToList();
        group = new ParagraphGroup(left, right);

        var leftText = JoinedText(group.Left);
        var rightText = JoinedText(group.Right);
        // When the space-joined texts are equal, only source paragraph ids are linked and the
        // markup stays as it was.
        if (leftText == rightText)
        {
            SourceParagraphIds.Link(left, right, _orientation.ContentSide);
            return;
        }

        // When both sides are entirely in tables, pairing is done cell by cell.
        if (group.Left.All(unit => unit.TableCell is not null) && group.Right.Count > 0 &&
            group.Right.All(unit => unit.TableCell is not null))
        {
            ProjectTableCells(group.Left, group.Right);
            return;
        }

        if (group.Left.Count == 1 && group.Right.Count > 1)
        {
            ProjectOneLeftManyRight(group, tables);
            return;
        }

        if (group.Left.Count > 1 && group.Right.Count > 1)
        {
            ProjectManyLeftManyRight(group, tables);
            return;
        }

        // The remaining cases reach here: one to one, many to one, and any group whose right side
        // is empty.
        ProjectJoined(group.Left, group.Right);
    }

    private void ProjectManyLeftManyRight(ParagraphGroup group, InsertedTableProjector tables)
    {
        // When all left units are in tables, ProjectTableCells itself falls back to a joined
        // projection if some right unit is not.
        if (group.Left.All(unit => unit.TableCell is not null))
        {
            ProjectTableCells(group.Left, group.Right);
            return;
        }

        // Only right units that correspond to the joined left text feed the compared content; the
        // rest are inserted afterwards.
        var (matched, unmatched) = ClassifyManyRight(group.Left, group.Right);
        SourceParagraphIds.Link(group.Left, matched, _orientation.ContentSide);

        var contents = _runs.ToComparedParagraphContents(group.Left, matched);
        // The contents list has one entry per left unit, in the same order.
        foreach (var (unit, index) in group.Left.SelectWithIndex())
            RevisionMarkupFactory.ReplaceParagraphContent(unit.SourceParagraph.AssertNotNull(), contents[index]);

        if (unmatched.Count > 0)
            InsertUnmatchedRight(unmatched, group.Left[group.Left.Count - 1].SourceParagraph.AssertNotNull(), tables);
    }

    /// <summary>
    /// Pairs table paragraphs cell by cell; falls back to a joined projection when either side
    /// holds a paragraph outside a table.
    /// </summary>
    private void ProjectTableCells(IReadOnlyList<ParagraphUnit> left, IReadOnlyList<ParagraphUnit> right)
    {
        if (left.Any(unit => unit.TableCell is null) || right.Any(unit => unit.TableCell is null))
        {
            ProjectJoined(left, right);
            return;
        }

        // Each aligned pair of structure units and content units gets its own joined projection.
        foreach (var aligned in TableRowCellAligner.Align(left, right))
            ProjectJoined(aligned.StructureUnits, aligned.ContentUnits);
    }

    private void ProjectJoined(IReadOnlyList<ParagraphUnit> left, IReadOnlyList<ParagraphUnit> right)
    {
        // ToComparedParagraphContents returns one content per left unit, and each one overwrites
        // that unit's own paragraph.
        SourceParagraphIds.Link(left, right, _orientation.ContentSide);

        var contents = _runs.ToComparedParagraphContents(left, right);
        foreach (var (unit, index) in left.SelectWithIndex())
            RevisionMarkupFactory.ReplaceParagraphContent(unit.SourceParagraph.AssertNotNull(), contents[index]);
    }

    internal static (IReadOnlyList<ParagraphUnit> Matched, IReadOnlyList<ParagraphUnit> Unmatched) ClassifyManyRight(
        IReadOnlyList<ParagraphUnit> left,
        IReadOnlyList<ParagraphUnit> right)
    {
        var leftText = JoinedText(left);
        var leftInTable = left.All(unit => unit.TableCell is not null);
        var matched = new List<ParagraphUnit>();
        var unmatched = new List<ParagraphUnit>();
        foreach (var unit in right)
            (CorrespondsToLeft(unit, leftText, leftInTable) ? matched : unmatched).Add(unit);

        return (matched, unmatched);
    }

    private static bool CorrespondsToLeft(ParagraphUnit unit, string leftText, bool leftInTable)
    {
        // When the left side is entirely in tables, a right unit outside any table never
        // corresponds.
        if (leftInTable && unit.TableCell is null)
            return false;

        return ParagraphSimilarity.CoversRight(leftText, unit.Text) || RelocatedEmbedAbsorber.Corresponds(leftText, unit);
    }

    private static void InsertUnmatchedRight(IReadOnlyList<ParagraphUnit> units, XElement anchor, InsertedTableProjector tables)
    {
        // Right units are split into adjacent runs of table units and non-table units, keeping
        // their order.
        foreach (var run in units.GroupAdjacent((prev, next) => (prev.TableCell is null) == (next.TableCell is null)))
        {
            if (run[0].TableCell is not null)
            {
                // Table runs are placed relative to the anchor paragraph itself.
                tables.InsertRightOnlyUnits(run, anchor, null);
            }
            else
            {
                // Ancestors excludes the anchor itself, so an anchor that is a direct body child
                // yields null and the anchor is used instead.
                var bodyLevel = anchor.Ancestors()
                    .FirstOrDefault(a => a.Parent is not null && a.Parent.Name == W.body);
                tables.InsertUnitsPreservingTables(run, bodyLevel ?? anchor, null, true);
            }
        }
    }

    private void ProjectOneLeftManyRight(ParagraphGroup group, InsertedTableProjector tables)
    {
        var left = group.Left[0];
        var paragraph = left.SourceParagraph.AssertNotNull();
        // A right unit matches when it is mostly the left text or a relocated embed of it.
        var matched = group.Right
            .Where(unit => ParagraphSimilarity.IsMostlyMatched(left.Text, unit.Text) ||
                           RelocatedEmbedAbsorber.Corresponds(left.Text, unit))
            .ToList();

        // When every right unit matches, the joined right atoms are compared against the single
        // left paragraph.
        if (matched.Count == group.Right.Count)
        {
            SourceParagraphIds.Link(group.Left, group.Right, _orientation.ContentSide);
            RevisionMarkupFactory.ReplaceParagraphContent(paragraph,
                _runs.ToComparedRuns(left.Atoms, RevisionMarkupFactory.JoinAtoms(group.Right)));
            return;
        }

        // When nothing matches, the left paragraph is marked structure-only and all right units go
        // in after it.
        if (matched.Count == 0)
        {
            MarkStructureOnly(left);
            tables.InsertUnitsPreservingTables(group.Right, paragraph, null, true);
            return;
        }

        SourceParagraphIds.Link(group.Left, matched, _orientation.ContentSide);
        RevisionMarkupFactory.ReplaceParagraphContent(paragraph,
            _runs.ToComparedRuns(left.Atoms, RevisionMarkupFactory.JoinAtoms(matched)));

        // With a partial match, the unmatched units are inserted after the paragraph that was just
        // rewritten.
        var unmatched = group.Right.Where(right => !matched.Contains(right)).ToList();
        tables.InsertUnitsPreservingTables(unmatched, paragraph, null, false);
    }

    private void MarkStructureOnly(ParagraphUnit unit)
    {
        // Paragraphs whose text is whitespace only are left unchanged.
        if (string.IsNullOrWhiteSpace(unit.Text))
            return;

        RevisionMarkupFactory.ReplaceParagraphContent(unit.SourceParagraph.AssertNotNull(),
            _runs.CreateStructureOnlyContent(unit.Atoms));
    }

    /// <summary>The first source paragraph of an in-line left unit in <paramref name="groups"/>.</summary>
    private static XElement NextSourceParagraph(IEnumerable<ParagraphGroup> groups) =>
        groups
            .SelectMany(group => group.Left)
            .Where(unit => !unit.IsOutOfLine)
            .Select(unit => unit.SourceParagraph)
            .FirstOrDefault(p => p is not null);

    /// <summary>
    /// This gives null when every unit is out of line or the list is empty.
    /// </summary>
    private static XElement LastInlineParagraph(IReadOnlyList<ParagraphUnit> units) =>
        units.LastOrDefault(unit => !unit.IsOutOfLine)?.SourceParagraph;

    /// <summary>
    /// The space join used here is also what the equality test in ProjectReplacement compares.
    /// </summary>
    private static string JoinedText(IReadOnlyList<ParagraphUnit> units) =>
        units.Select(unit => unit.Text).StringJoin(" ");
}
