/*
 * Collects table cells that a redline marks as wholly inserted or deleted into column regions, so
 * that a side-by-side view can show each region as one block. Find takes the outermost table
 * around each revision paragraph, and a Finder scans its rows in order. Each vertical run of
 * marked cells gets a new change group, and the Finder records which existing change groups the
 * cells' atoms and numbering belong to. Build removes those absorbed groups from the shared group
 * dictionary, renumbers each column group to its smallest absorbed id, and emits one region per
 * group and kind. Result.Apply later removes the absorbed spans from one side's projection and
 * attaches that side's regions, with their paragraph ids routed.
 */
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.RedlineSideBySide;

internal static class TableRegions {
    /// <summary>
    /// Regions pairs each table region with the part it came from. AbsorbedGroups holds every
    /// change group id whose content now lives inside some region.
    /// </summary>
    public sealed record Result(
        IReadOnlyList<(string Part, TableRegion Region)> Regions,
        IReadOnlySet<int> AbsorbedGroups) {

        /// <summary>
        /// Builds a copy of the projection that drops every span belonging to an absorbed group. It
        /// keeps only the regions on the projection's own side, each routed through RouteCellIds,
        /// and discards any region that routes to nothing.
        /// </summary>
        public SideProjection Apply(SideProjection projection, PieceRoute route) {
            SideProjection result = projection with {
                Spans = projection.Spans.Where(s => !AbsorbedGroups.Contains(s.Group)).ToArray(),
                TableRegions = Regions
                    .Where(r => r.Region.Side == projection.Side)
                    .Select(r => RouteCellIds(r.Part, r.Region, route))
                    .OfType<TableRegion>()
                    .ToArray()
            };
            return result;
        }

        /// <summary>
        /// Maps each cell paragraph id through the route and drops ids that route to null. The kept
        /// ids stay in their original order.
        /// </summary>
        static TableRegion? RouteCellIds(string part, TableRegion region, PieceRoute route) {
            string[] routed = region.CellParaIds
                .Select(id => route(part, id))
                .OfType<string>()
                .ToArray();
            // A region with no routable cell cannot be placed on this side, so it is discarded.
            if (routed.Length == 0) {
                return null;
            }

            // The placeholder span is re-anchored to the first routed id, because the original
            // first id may have been dropped or renamed.
            return region with {
                CellParaIds = routed,
                Span = region.Span with { ParaId = routed[0] }
            };
        }
    }

    /// <summary>
    /// Mutates groups. New column groups are added to it, and absorbed groups are removed or
    /// renamed during Build.
    /// </summary>
    public static Result Find(
        IReadOnlyList<(string Part, XElement Paragraph)> revisionParagraphs,
        IReadOnlyDictionary<XElement, List<Atom>> atomsByParagraph,
        Dictionary<int, ChangeGroup> groups,
        IReadOnlyDictionary<XElement, int> numberGroups) {
        Finder finder = new Finder(atomsByParagraph, groups, numberGroups);
        // Ancestors runs from the nearest element outward, so LastOrDefault gives the outermost
        // table. Distinct visits a table only once even when several of its paragraphs are
        // revised, because tuple equality compares the elements by reference.
        foreach ((string part, XElement table) in revisionParagraphs
            .Select(p => (p.Part, OutermostTable: p.Paragraph.Ancestors(XNames.W.tbl).LastOrDefault()))
            .Where(t => t.OutermostTable is not null && !t.OutermostTable.Ancestors(XNames.MC.Fallback).Any())
            .Distinct()
            .ToArray()) {
            finder.Visit(part, table);
        }
        return finder.Build();
    }

    /// <summary>
    /// Keeps only matches whose nearest boundary ancestor is the container. For example, rows of a
    /// table nested in a cell are not returned as rows of the outer table.
    /// </summary>
    static IEnumerable<XElement> OwnDescendants(XElement container, XName name, XName boundary) {
        return container.Descendants(name)
            .Where(e => e.Ancestors(boundary).FirstOrDefault() == container);
    }

    /// <summary>
    /// GridStart and GridEnd form a half-open range of grid columns, counted from zero across the
    /// row.
    /// </summary>
    sealed record RegionCell(XElement Cell, SpanKind Kind, string ParaId, int GridStart, int GridEnd);

    sealed class Finder {
        readonly IReadOnlyDictionary<XElement, List<Atom>> atomsByParagraph;
        readonly IReadOnlyDictionary<XElement, int> numberGroups;
        readonly Dictionary<int, ChangeGroup> groups;
        /// <summary>
        /// Maps each column group id to the ids of the change groups found inside its cells.
        /// </summary>
        readonly Dictionary<int, HashSet<int>> groupToIds = new Dictionary<int, HashSet<int>>();
        readonly List<(int Group, string Part, RegionCell Cell)> regionCells =
            new List<(int Group, string Part, RegionCell Cell)>();
        /// <summary>
        /// Stops a paragraph id of a given kind in one part from starting more than one region
        /// cell, even across nested or repeated visits.
        /// </summary>
        readonly HashSet<(string Part, SpanKind Kind, string ParaId)> claimed =
            new HashSet<(string Part, SpanKind Kind, string ParaId)>();
        int nextGroup;

        public Finder(
            IReadOnlyDictionary<XElement, List<Atom>> atomsByParagraph,
            Dictionary<int, ChangeGroup> groups,
            IReadOnlyDictionary<XElement, int> numberGroups) {
            this.atomsByParagraph = atomsByParagraph;
            this.numberGroups = numberGroups;
            this.groups = groups;
            // New ids start above the largest existing key, or at 1 when groups is empty, so they
            // never collide with existing groups.
            nextGroup = groups.Keys.DefaultIfEmpty(0).Max() + 1;
        }

        public void Visit(string part, XElement table) {
            // Maps grid ranges claimed by the previous row to their column ids. Only the row
            // directly above can be continued.
            Dictionary<(int GridStart, int GridEnd), int> claims = new Dictionary<(int, int), int>();
            int? column = null;
            foreach (XElement row in OwnDescendants(table, XNames.W.tr, XNames.W.tbl)) {
                XElement[] cells = OwnDescendants(row, XNames.W.tc, XNames.W.tr).ToArray();
                // Materialised at once because GetRowRegionCells adds to claimed as it runs.
                // Enumerating it a second time would return nothing.
                RegionCell[] rowCells = GetRowRegionCells(part, cells)
                    .ToArray();
                Dictionary<(int GridStart, int GridEnd), int> nextClaims = new Dictionary<(int, int), int>();
                // A row made only of region cells and plain cells joins the current column.
                bool sameColumn =
                    rowCells.Length > 0 && cells.All(c => rowCells.Any(r => r.Cell == c) || HasGridSpanOnly(c));
                if (sameColumn) {
                    // A whole-row region extends the current column, or starts a new column if the
                    // previous row was not part of one.
                    int newGroup = column ?? NewColumn(part);
                    foreach (RegionCell cell in rowCells) {
                        Attach(newGroup, cell);
                    }
                    column = new int?(newGroup);
                } else {
                    // A mixed row ends any whole-row column, and its marked runs are matched to
                    // the previous row by grid range instead.
                    column = null;
                    foreach (RegionCell[] run in ChunkByClaim(cells, rowCells)) {
                        (int GridStart, int GridEnd) key = (run[0].GridStart, run[^1].GridEnd);
                        bool hasPrior = claims.TryGetValue(key, out int prior);
                        // Blank cells only continue the column of a vertically merged cell above them.
                        if (run.All(s => IsBlankCell(s.Cell)) &&
                            !(hasPrior && run.All(s => IsMergeContinuation(s.Cell)))) {
                            continue;
                        }
                        // The run reuses the column id from the row above when that row claimed
                        // the same grid range, and otherwise starts a new column.
                        int id = hasPrior ? prior : NewColumn(part);
                        nextClaims[key] = id;
                        foreach (RegionCell cell in run) {
                            Attach(id, cell);
                        }
                    }
                }
                // After a whole-row match nextClaims is empty, so the following row cannot
                // continue any run by grid range.
                claims = nextClaims;
                // Only cells that are not regions are searched for nested tables. A region cell's
                // nested content is already absorbed by Attach.
                foreach (XElement cell in cells
                    .Where(c => rowCells.All(r => r.Cell != c))) {
                    foreach (XElement nested in OwnDescendants(cell, XNames.W.tbl, XNames.W.tc)) {
                        Visit(part, nested);
                    }
                }
            }
        }

        public Result Build() {
            // Absorbed ids are dropped from groups before renaming, so the renamed entry written
            // next is the one that stays.
            HashSet<int> absorbedGroups = groupToIds.Values
                .SelectMany(ids => ids).ToHashSet();
            foreach (int id in absorbedGroups) {
                groups.Remove(id);
            }
            Dictionary<int, int> groupToId = new Dictionary<int, int>();
            // Each column group with absorbed ids takes over the smallest of them as its id,
            // keeping the column's part and paragraph ids. Columns with no absorbed ids keep their
            // new id.
            foreach (var (gid, ids) in groupToIds.Where(kv => kv.Value.Count > 0)) {
                groupToId[gid] = ids.Min();
                groups[ids.Min()] = groups[gid] with { Id = ids.Min() };
                groups.Remove(gid);
            }

            (string Part, TableRegion Region)[] regions = regionCells
                .GroupBy(c => (Group: groupToId.GetValueOrDefault(c.Group, c.Group), c.Cell.Kind))
                .Select(g => {
                    // Cells are grouped by their final group id and kind, so one column can
                    // produce both a left region and a right region. Inserted cells go to the
                    // right side and deleted cells to the left.
                    Side side = g.Key.Kind == SpanKind.Insert ? Side.Right : Side.Left;
                    string[] paraIds = g.Select(c => c.Cell.ParaId).ToArray();
                    // Each region carries a zero-length span anchored at its first paragraph. The
                    // span holds a single U+FFFC object replacement character and uses the
                    // region's group id.
                    return (g.First().Part, new TableRegion(
                        side,
                        paraIds,
                        new ProjectedSpan(paraIds[0], 0, 0, g.Key.Kind, '\uFFFC'.ToString(), g.Key.Group, false)
                    ));
                })
                .ToArray();

            return new Result(regions, absorbedGroups);
        }

        /// <summary>
        /// Registers a fresh change group for a column in the given part, with no paragraph ids and
        /// no other details set.
        /// </summary>
        int NewColumn(string part) {
            int id = nextGroup++;
            groups[id] = new ChangeGroup(id, part, null, null, null);
            return id;
        }

        /// <summary>
        /// Records the cell under the column and gathers the change groups of every atom and
        /// numbering entry in the cell's paragraphs.
        /// </summary>
        void Attach(int id, RegionCell cell) {
            regionCells.Add((id, groups[id].Part, cell));
            if (!groupToIds.TryGetValue(id, out HashSet<int>? ids)) {
                groupToIds[id] = ids = new HashSet<int>();
            }
            // Descendants also reaches paragraphs of tables nested in the cell, so their groups
            // are absorbed too.
            foreach (XElement paragraph in cell.Cell.Descendants(XNames.W.p)) {
                foreach (Atom atom in atomsByParagraph.GetValueOrDefault(paragraph) ?? new List<Atom>()) {
                    ids.Add(atom.Group);
                }
                if (numberGroups.TryGetValue(paragraph, out int number)) {
                    ids.Add(number);
                }
            }
            // The column keeps the first left or right paragraph id it receives. Later cells do
            // not overwrite it.
            Side side = cell.Kind == SpanKind.Insert ? Side.Right : Side.Left;
            ChangeGroup info = groups[id];
            if (side == Side.Left && info.LeftParaId == null) {
                groups[id] = info with { LeftParaId = cell.ParaId };
            } else if (side == Side.Right && info.RightParaId == null) {
                groups[id] = info with { RightParaId = cell.ParaId };
            }
        }

        // A marked cell counts only when none of its paragraphs is matched on the opposite
        // side and every atom in it carries the cell's own mark outside a move.
        SpanKind? GetCellInsertDeleteMark(XElement cell) {
            XElement? properties = cell.Element(XNames.W.tcPr);
            string? revisionCode = properties?.Attribute(DR.cellRevision)?.Value;
            // An insert mark, whether an element or a revision attribute, is checked before a
            // delete mark. A cell carrying both counts as inserted.
            SpanKind? kind = properties?.Element(XNames.W.cellIns) is not null || revisionCode == "cellIns"
                ? SpanKind.Insert
                : properties?.Element(XNames.W.cellDel) is not null || revisionCode == "cellDel"
                ? new SpanKind?(SpanKind.Delete)
                : default;
            if (kind is null) {
                return default;
            }

            // An inserted cell must have no paragraph matched on the left side, and a deleted cell
            // none matched on the right.
            XName paragraphAttribute = kind is SpanKind.Insert ? DR.leftParaId : DR.rightParaId;
            XElement[] paragraphs = cell.Descendants(XNames.W.p).ToArray();
            // Paragraphs with no atoms pass this test, so an empty marked cell still counts as
            // marked.
            return paragraphs.All(paragraph => paragraph.Attribute(paragraphAttribute) is null &&
                    (atomsByParagraph.GetValueOrDefault(paragraph) ?? new List<Atom>())
                        .All(atom => atom.Kind == kind && !atom.Source.Ancestors().Any(IsInsideInnerAtomRevision)))
                ? kind
                : default;
        }

        static string? GetCellParagraphId(XElement cell, SpanKind kind) {
            XName paragraphAttribute = kind == SpanKind.Insert ? DR.rightParaId : DR.leftParaId;
            // Reads the id on the cell's own side. It takes the first non-null id from a paragraph
            // whose nearest cell is this one and that is not inside a fallback.
            return cell
                .Descendants(XNames.W.p)
                .Where(paragraph =>
                    paragraph.Ancestors(XNames.W.tc).First() == cell &&
                    !ParagraphAtoms.IsInFallback(paragraph))
                .Select(paragraph => paragraph.Attribute(paragraphAttribute)?.Value)
                .FirstOrDefault(id => id is not null);
        }

        /// <summary>
        /// Tests one ancestor element of an atom source for a move wrapper. Atoms under one keep
        /// their cell from counting as marked.
        /// </summary>
        static bool IsInsideInnerAtomRevision(XElement paragraph) {
            return paragraph.Name == XNames.W.moveFrom || paragraph.Name == XNames.W.moveTo;
        }

        /// <summary>
        /// A cell is blank when all of its atoms are whitespace. A cell with no atoms at all is
        /// also blank.
        /// </summary>
        bool IsBlankCell(XElement cell) => cell.Descendants(XNames.W.p)
            .All(paragraph => (atomsByParagraph.GetValueOrDefault(paragraph) ?? new List<Atom>())
                .All(atom => char.IsWhiteSpace(atom.Value)));

        /// <summary>
        /// A vMerge with no val, or with val "continue", continues a vertical merge from the cell
        /// above.
        /// </summary>
        static bool IsMergeContinuation(XElement cell) {
            XElement? merge = cell.Element(XNames.W.tcPr)?.Element(XNames.W.vMerge);
            return merge is not null && merge.Attribute(XNames.W.val)?.Value is null or "continue";
        }

        /// <summary>
        /// A cell counts as plain when its properties hold at most gridSpan and no paragraph in it
        /// is matched on either side.
        /// </summary>
        static bool HasGridSpanOnly(XElement cell) {
            XElement? properties = cell.Element(XNames.W.tcPr);
            return (properties is null ||
                properties.Elements().All(e => e.Name == XNames.W.gridSpan)) &&
                cell.Descendants(XNames.W.p).All(e => e.Attribute(DR.leftParaId) is null && e.Attribute(DR.rightParaId) is null);
        }

        /// <summary>
        /// A missing, unreadable, zero or negative gridSpan counts as one column.
        /// </summary>
        static int ColumnSpan(XElement cell) {
            XElement? span = cell.Element(XNames.W.tcPr)?.Element(XNames.W.gridSpan);
            return int.TryParse(span?.Attribute(XNames.W.val)?.Value, out int columns) && columns > 0 ? columns : 1;
        }

        /// <summary>
        /// Splits the row into maximal runs of adjacent region cells. For example, cells A, B, c, D
        /// with c unmarked give [A, B] and [D].
        /// </summary>
        static IEnumerable<RegionCell[]> ChunkByClaim(IReadOnlyList<XElement> cells, IReadOnlyList<RegionCell> claimed) {
            List<RegionCell> chunk = new List<RegionCell>();
            foreach (XElement cell in cells) {
                RegionCell? regionCell = claimed.FirstOrDefault(r => r.Cell == cell);
                if (regionCell is not null) {
                    chunk.Add(regionCell);
                } else if (chunk.Count > 0) {
                    yield return chunk.ToArray();
                    chunk.Clear();
                }
            }
            if (chunk.Count > 0) {
                yield return chunk.ToArray();
            }
        }

        IEnumerable<RegionCell> GetRowRegionCells(string part, IEnumerable<XElement> cells) {
            int column = 0;
            foreach (XElement cell in cells) {
                int start = column;
                // The column counter advances before the mark check, so unmarked cells still shift
                // the grid ranges. Spans of 1, 2 and 1 give ranges 0–1, 1–3 and 3–4.
                column += ColumnSpan(cell);
                SpanKind? mark = GetCellInsertDeleteMark(cell);
                if (mark is null) {
                    continue;
                }
                SpanKind kind = mark.Value;
                string? paraId = GetCellParagraphId(cell, kind);
                // Cells without a paragraph id, or whose id was already claimed, are skipped.
                if (paraId is null || !claimed.Add((part, kind, paraId))) {
                    continue;
                }
                yield return new RegionCell(cell, kind, paraId, start, column);
            }
        }
    }
}
