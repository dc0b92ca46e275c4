/*
 * Produces a copy of a .docx whose numbering labels carry a chosen shading fill, and matches
 * rendered label rectangles to the number spans they belong to. Shade clones the numbering
 * definitions, replaces each level's highlight with a clear shading, and saves the result. Assign
 * first merges each page's label rectangles into touching components. It then records every span,
 * band and component pairing within DriftLimit and resolves them greedily from the smallest
 * horizontal gap upward.
 */
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Xml;

namespace Lornetec.Docx.RedlineSideBySide;

internal static class NumberingShader
{
    /// <summary>
    /// Largest horizontal gap, in the rectangles' own units, allowed between a label component and
    /// a band for a claim to be recorded.
    /// </summary>
    private const double DriftLimit = 144;

    public static void Shade(string sourcePath, string fill, string outputPath)
    {
        using var doc = DocxDocument.Open(sourcePath, isEditable: false);

        IReadOnlyXElement? numbering = doc.MainDocxPart.NumberingDefinitionsPart?.XRoot;
        // With no numbering part the document is saved unchanged.
        if (numbering is not null)
        {
            // The document is opened read-only, so edits go to a detached copy that then replaces
            // the whole part.
            XElement clone = numbering.Clone();
            foreach (XElement lvl in clone.Descendants(XNames.W.lvl))
            {
                XElement rPr = lvl.GetOrCreateElementInWmlOrder(
                    XNames.W.rPr, XNames.W.CT_Lvl);
                // Dropping the highlight leaves the new shading as the level's only run
                // background.
                rPr.Element(XNames.W.highlight)?.Remove();
                // An existing shd is replaced and a new one is placed in schema order within rPr.
                rPr.InsertOrReplaceInWmlOrder(new XElement(XNames.W.shd,
                    new XAttribute(XNames.W.val, "clear"),
                    new XAttribute(XNames.W.color, "auto"),
                    new XAttribute(XNames.W.fill, fill)), XNames.W.CT_RPr);
            }

            doc.MainDocxPart.AddOrReplaceNumberingDefinitionsPart(clone);
        }

        doc.SaveAs(outputPath);
    }

    /// <summary>
    /// Assigns rendered numbering label components to the number spans whose
    /// text bands lie on the same line and closest to the label. Each label
    /// component is assigned at most once, and each span gets at most one
    /// label per page.
    /// </summary>
    public static Dictionary<ProjectedSpan, ImmutableList<SimpleRegion>> Assign(
        IEnumerable<ProjectedSpan> numberSpans,
        IReadOnlyList<SimpleRegion> labels,
        IReadOnlyDictionary<string, ImmutableList<SimpleRegion>> bands)
    {
        ProjectedSpan[] spans = numberSpans.ToArray();

        // Components are built from all labels on a page together, so pieces of different labels
        // can merge.
        Dictionary<int, List<List<Rectangle>>> labelComponents = labels
            .GroupBy(l => l.PageIndex)
            .ToDictionary(
                g => g.Key,
                g => Components(g.SelectMany(l => l.Rectangles)));

        // Pass 1, collection only: record every candidate claim (span × label
        // component) with its horizontal distance from the band, without
        // deciding anything yet.
        var claims =
            new List<(ProjectedSpan Span, int Page, List<Rectangle> Label, double Drift)>();
        foreach (ProjectedSpan numberSpan in spans)
        {
            // A span without bands makes no claims but still gets an empty list in the result.
            if (!bands.TryGetValue(numberSpan.ParaId, out ImmutableList<SimpleRegion>? pageBands))
            {
                continue;
            }

            foreach (SimpleRegion band in pageBands)
            {
                if (!labelComponents.TryGetValue(band.PageIndex, out List<List<Rectangle>>? comps))
                {
                    continue;
                }

                Bounds[] bandParts = band.Rectangles.Select(BoundsOf).ToArray();
                foreach (List<Rectangle> comp in comps)
                {
                    var comp2 = XY(comp);
                    // A band part counts only if the component's vertical centre lies within it
                    // and the component sits no more than DriftLimit left of it and does not start
                    // past its right edge. Example: component 10–20 and band 100–300 give a gap of
                    // 80, so a claim is made. With no qualifying part the drift is double.MaxValue
                    // and no claim is made.
                    double drift = bandParts
                        .Where(b => Overlaps(comp2, b) && comp2.Right >= b.Left - DriftLimit
                                    && comp2.Left <= b.Right)
                        .Select(b => Gap(comp2, b))
                        .DefaultIfEmpty(double.MaxValue)
                        .Min();
                    if (drift <= DriftLimit)
                    {
                        claims.Add((numberSpan, band.PageIndex, comp, drift));
                    }
                }
            }
        }

        // Pass 2, decision: claims are taken closest first; each span keeps
        // one label per page, and each label component (by reference) is
        // assigned only once.
        var byLabel = spans.ToDictionary(s => s, _ => new List<SimpleRegion>());
        var painted = new HashSet<(ProjectedSpan Span, int Page)>();
        var seen = new HashSet<List<Rectangle>>();

        // OrderBy is stable, so equal drifts resolve in collection order: span, then band, then
        // component.
        foreach ((ProjectedSpan span, int page, List<Rectangle> label, double _) in
                 claims.OrderBy(p => p.Drift))
        {
            // painted is tested first, so the short-circuit keeps a label from being marked seen
            // by a span that already has one on that page. seen compares lists by reference.
            if (painted.Contains((span, page)) || !seen.Add(label))
            {
                continue;
            }

            painted.Add((span, page));
            byLabel[span].Add(new SimpleRegion(page, label.AsImmutableList()));
        }

        // Each input span is a key, and its regions are sorted by page.
        return byLabel.ToDictionary(
            kv => kv.Key,
            kv => kv.Value.OrderBy(r => r.PageIndex).AsImmutableList());
    }

    /// <summary>
    /// Groups label rectangles, taken left to right, into components of
    /// pieces that sit on the same line and touch or nearly touch.
    /// </summary>
    private static List<List<Rectangle>> Components(IEnumerable<Rectangle> labelPieces)
    {
        var comps = new List<List<Rectangle>>();
        // Each piece joins the first existing component it touches; components are never merged
        // afterwards.
        foreach (Rectangle r in labelPieces.OrderBy(r => XY(r).Left))
        {
            Bounds b = XY(r);
            List<Rectangle>? home = comps.FirstOrDefault(c =>
                c.Any(o => Overlaps(XY(o), b) && Gap(XY(o), b) < 1));
            if (home == null)
            {
                comps.Add([r]);
            }
            else
            {
                home.Add(r);
            }
        }

        return comps;
    }

    private readonly record struct Bounds(double Left, double Right,
        double Top, double Bottom);

    private static Bounds BoundsOf(Rectangle r) => XY(r);

    /// <summary>
    /// Normalises rectangles whose edges are given in either order.
    /// </summary>
    private static Bounds XY(Rectangle r) =>
        new(Math.Min(r.Left, r.Right), Math.Max(r.Left, r.Right),
            Math.Min(r.Top, r.Bottom), Math.Max(r.Top, r.Bottom));

    /// <summary>
    /// Union bounding box of all the rectangles in a component.
    /// </summary>
    private static Bounds XY(IReadOnlyCollection<Rectangle> rs)
    {
        Bounds[] all = rs.Select(XY).ToArray();
        return new Bounds(all.Min(a => a.Left), all.Max(a => a.Right),
            all.Min(a => a.Top), all.Max(a => a.Bottom));
    }

    /// <summary>
    /// Not symmetric: only a's vertical centre is tested against b's vertical span, edges
    /// inclusive.
    /// </summary>
    private static bool Overlaps(Bounds a, Bounds b)
    {
        double centerY = (a.Top + a.Bottom) / 2;
        return centerY >= b.Top && centerY <= b.Bottom;
    }

    private static double Gap(Bounds a, Bounds b) =>
        Math.Max(0, Math.Max(b.Left - a.Right, a.Left - b.Right));
}
