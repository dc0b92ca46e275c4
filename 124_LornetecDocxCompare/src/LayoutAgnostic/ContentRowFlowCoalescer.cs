using Lornetec.Xml;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Collapses the stacked change groups of an intra-cell text edit into one flow.
/// </summary>
/// <remarks>
/// A cell whose content is a block list -- several paragraph XElement children -- is backed by a cell unit per
/// paragraph, and the aligner over-observes each of those small paragraph diffs at a table-LCS score the marker
/// cannot clear: a one-word edit in one paragraph fragments into add / equal / delete units every later paragraph of
/// the cell must share, so the later paragraphs match across their rows -- order scrambled, later paragraphs landing
/// in an earlier row's line, and a single short figure cell reading as another and forcing the baseline back
/// paragraph-granular for the whole document. Each side of such a fragmentation is a set of synthetic sibling rows
/// every part of which anchored to the same cell-unit pairing: one cell's content redistributed, not a real row or
/// column reshuffle. With a single changed row per cell this coalesces the cell's rows back into one row carrying a
/// single whole-cell change -- the layout-agnostic expression of that edit.
/// </remarks>
internal static class ContentRowFlowCoalescer {
  /// <summary>The directions in which neighbouring groups are walked for a cell's further rows.</summary>
  /// <remarks>
  /// The walk steps one group backwards and one group forwards at a time from the coalesced group, and stops in
  /// each direction at the first group that carries left-side content or no unclaimed row of the same cell.
  /// </remarks>
  private static readonly int[] RenderingGaps = [-1, 1];

  /// <summary>
  /// The cell-flow changes as one row flow whose paragraphs sit on the table's common column band.
  /// </summary>
  /// <remarks>
  /// A run of same-key cell units cannot be matched within its rows: the original cell's paragraphs sit across
  /// several rendering lines, and those rows are held apart by the edit's group boundaries, so the paragraphs of
  /// one cell fragment into groups scattered over separate rows. Coalescing joins the cell's rows into one flow
  /// first, so later matching reads the cell's content as a whole.
  /// </remarks>
  public static IReadOnlyList<ParagraphGroup> Coalesce(IReadOnlyList<ParagraphGroup> groups) {
    // Right sides are copied up front so the rebuild pass can filter rows out of the original
    // lists after every chain has claimed its own.
    var flat = groups.Select(group => group.Right.ToList()).ToList();
    var coalesced = new Dictionary<int, ParagraphUnit>();
    // The content rows the chains borrow, across every chain. Two chains can reach the same rendering row --
    // adjacent candidates probing the same offset, or a block the table itself splits across two changed rows --
    // and only the first to claim a row may use its content: a row cannot carry two chains' paragraphs, and a table
    // row holds its cells side by side, so the second chain folding the same rows in would lay its paragraphs onto
    // the first's cells or grow the row past its own line.
    var borrowed = new HashSet<ParagraphUnit>(ReferenceEqualityComparer.Instance);
    for (int index = 0; index < groups.Count; index++) {
      var group = groups[index];
      // A group missing either side is a pure insertion or deletion, not an edited cell, and is
      // left as it is.
      if (group.Left.Count == 0 || group.Right.Count == 0) {
        continue;
      }

      if (!group.Left.All(unit => unit.TableCell == null)) {
        // The left side already carries table cell content of its own; its cell identity is the real structure it
        // carries, and flattening it would strip the rows away.
        continue;
      }
      var rows = group.Right.Where(unit => unit.TableCell != null).ToList();
      if (rows.Count == 0) {
        continue;
      }

      // RowIndex is part of the key, so rows of the same table but a different row index never
      // join one chain.
      var cellKeys = rows.Select(unit => (unit.TableCell!.TableKey, unit.TableCell!.RowIndex)).Distinct().ToList();
      if (cellKeys.Count != 1) {
        // The test is exactly one cell key, not whether the chain stacks several cells' rows: any cell edit that puts
        // in a new whole row stacks the inserted row with the matched one, and flattening that group strips the
        // cells down to one cell's text. What outgrows a change row is one cell's content, and that is a single key.
        continue;
      }

      var (tableKey, rowIndex) = cellKeys[0];
      // The group's own rows seed the chain; earlier neighbour rows go before them and later ones after, and
      // Flatten reorders everything by cell index.
      var duplicates = new List<ParagraphUnit>(rows);
      foreach (var unit in rows) {
        borrowed.Add(unit);
      }

      // Gather the coalescing chain's rendering lines: neighbouring groups without left-side content that carry a
      // row of the same cell. Only a row no other chain has already claimed counts -- folding a claimed row in
      // doubles its text -- and the walk stops at the first neighbour that offers no such row.
      GatherChainRows(groups, flat, borrowed, index, tableKey, rowIndex, duplicates);

      // The first left unit supplies only the parent key; the left side itself is kept unchanged
      // in the rebuilt group.
      coalesced[index] = Flatten(group.Left[0], duplicates);

      // The reported count is only the rows borrowed from neighbours, so zero means the group's
      // own rows were merged alone.
      LaAlignmentDiagnostics.Observer?.ContentRowCoalesced(tableKey, rowIndex, duplicates.Count - rows.Count);
    }

    // With nothing coalesced, the input list is returned as is rather than a copy.
    if (coalesced.Count == 0) {
      return groups;
    }

    var runs = new List<ParagraphGroup>(groups.Count);
    for (int index = 0; index < groups.Count; index++) {
      var left = groups[index].Left;

      // The borrowed rows now live in the replacement unit; everything else on the right side stays as it was.
      var right = flat[index].Where(unit => !borrowed.Contains(unit)).ToList();

      if (coalesced.TryGetValue(index, out var replacement)) {
        // The merged unit goes first on the right side, ahead of any non-cell units the group
        // kept.
        right.Insert(0, replacement);
      }

      // A neighbour whose right side was wholly borrowed and which had no left content disappears
      // from the output.
      if (left.Count > 0 || right.Count > 0) {
        runs.Add(new(left, right) { Recovered = groups[index].Recovered });
      }
    }

    return runs;
  }

  private static void GatherChainRows(
    IReadOnlyList<ParagraphGroup> groups,
    IReadOnlyList<List<ParagraphUnit>> flat,
    HashSet<ParagraphUnit> borrowed,
    int index,
    string tableKey,
    int rowIndex,
    List<ParagraphUnit> duplicates) {
    foreach (int gap in RenderingGaps) {
      int neighbour = index + gap;
      // Each direction keeps walking while neighbours keep yielding rows, so one chain can absorb
      // several consecutive groups on either side.
      while (neighbour >= 0 && neighbour < groups.Count) {
        if (groups[neighbour].Left.Count > 0) {
          // A group with left-side content is not a rendering line of this cell, so the walk stops there.
          break;
        }

        List<ParagraphUnit> chainRows = [.. flat[neighbour]
          .Where(unit => !borrowed.Contains(unit)
            && unit.TableCell is { } cell
            && cell.TableKey == tableKey
            && cell.RowIndex == rowIndex)];

        if (chainRows.Count == 0) {
          break;
        }

        foreach (var unit in chainRows) {
          // Claiming rows while walking keeps the backward and forward passes, and later chains,
          // from taking the same row twice.
          borrowed.Add(unit);
        }
        if (gap < 0) {
          duplicates.InsertRange(0, chainRows);
        } else {
          duplicates.AddRange(chainRows);
        }
        neighbour += gap;
      }
    }
  }

  /// <summary>
  /// The run's rows as one unit on the anchor's parent key, its atoms in cell order with a space between adjacent
  /// cells and its first cell as the source of the section and width properties.
  /// </summary>
  private static ParagraphUnit Flatten(ParagraphUnit anchor, IReadOnlyList<ParagraphUnit> rows) {
    // OrderBy is stable, so rows that share a cell index keep their chain order: backward rows first,
    // then own, then forward.
    var cells = rows
      .OrderBy(cell => cell.TableCell!.CellIndex)
      .ToList();

    var atoms = new List<ParagraphAtom>();
    foreach (var cell in cells) {
      if (atoms.Count > 0) {
        // The space goes between cells only, never before the first, so two cells "ab" and "cd"
        // give "ab cd".
        atoms.Add(new TextAtom(' ', ' ', null));
      }
      atoms.AddRange(cell.Atoms);
    }

    var probe = cells[0];
    // The text is built only from diffable atoms, while Atoms keeps every atom, so the text can be
    // shorter than the atom list.
    return new(atoms.Where(atom => atom.IsDiffable).Select(atom => atom.DiffChar).StringConcat(), anchor.ParentKey, null, null) {
      Atoms = atoms,
      OriginParagraphs = cells.SelectMany(cell => cell.OriginParagraphs).ToList(),
      SectionWidthTwips = probe.SectionWidthTwips,
      EffectiveWidthTwips = probe.EffectiveWidthTwips,
      SectionIsMultiColumn = probe.SectionIsMultiColumn,
    };
  }
}
