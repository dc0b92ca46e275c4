using DocumentFormat.OpenXml;
using Lornetec.Docx.Layout.Parsing;

namespace Lornetec.Docx.Layout.Drawing;
using Layout.Model;
using static Parsing.AnchoredObjectParser;


/// <summary>
/// Reads a diagram's cached drawing part into a group of children, each placed in the group's coordinate space.
/// An unreadable drawing yields no group.
/// </summary>
internal static class DiagramDrawingParser
{
    /// <summary>The text colours each data point's run asks for.</summary>
    private sealed class DiagramTextColors(OpenXmlElement data, OpenXmlElement colors)
    {
        private readonly Dictionary<string, (string Token, int Index)> points = IndexPoints(data);

        /// <summary>`txFillClrLst` palette colour of the diagram point `modelId`, resolved through `theme`.
        /// Anything unreadable falls back to the inherited colour.</summary>
        public string? TextColorHex(string? modelId, ThemeColors theme, List<Diagnostic> diagnostics, string sourcePath)
        {
            var txColors = colors.ChildElements.FirstOrDefault(e => e.LocalName == "colorsDef")
                ?.ChildElements.FirstOrDefault(e => e.LocalName == "txFillClrLst");
            // A missing id, an unknown point or a colours part without txFillClrLst returns null,
            // keeping the inherited colour.
            if (modelId is null || !this.points.TryGetValue(modelId, out var point) || txColors is null)
                return null; // keeps the inherited colour
            var colorNames = txColors.ChildElements.Where(e => e.LocalName == "srgbClr" || e.LocalName == "schemeClr")
                .Select(e => e.HasAttributes ? e.GetAttributes()[0].Value : null).ToList();
            if (colorNames.Count == 0)
                return null;
            var token = point.Token.Trim();
            // A percentage-valued prSet text yields no colour at all, even when the palette has
            // entries.
            if (token.EndsWith('%') && int.TryParse(token[..^1], out var pct))
                return null; // a percentage is an editing value, not a colour.
            // The palette repeats cyclically: with 3 colours, the point at index 4 takes colour 1.
            var color = colorNames[point.Index % colorNames.Count];
            var text = ThemeColors.AlignLocale(theme.Resolve(color));
            return text;
        }

        private static Dictionary<string, (string Token, int Index)> IndexPoints(OpenXmlElement data)
        {
            var result = new Dictionary<string, (string Token, int Index)>();
            foreach (var pt in OuterChildElements(data.ChildElements.FirstOrDefault(e => e.LocalName == "ptLst")).Where(e => e.LocalName == "pt"))
            {
                var id = pt.HasAttributes ? pt.GetAttributes()[0].Value : null;
                var prSet = pt.ChildElements.FirstOrDefault(e => e.LocalName == "prSet");
                if (id is not null)
                    result[id] = (prSet?.InnerText ?? string.Empty, result.Count);
            }
            return result;
        }
    }

    /// <summary>
    /// The top-level mapping passes coordinates through unchanged, since top-level shapes are
    /// already in group space.
    /// </summary>
    private static readonly Func<long, long, long, long, ChildFrame> Identity = static (x, y, cx, cy) => new(x, y, cx, cy);

    /// <param name="parts">the diagram's drawing, data and colours parts.</param>
    /// <param name="parseStory">the story factory so a shape's text reflows against its frame.</param>
    public static AnchoredGroupContent? Parse(DiagramParts parts, string sourcePath, List<Diagnostic> diagnostics, StoryParser? parseStory, ThemeColors theme)
    {
        var textColors = new DiagramTextColors(parts.Data, parts.Colors);
        var group = parts.Drawing.ChildElements.FirstOrDefault(e => e.LocalName == "shapelayout");
        if (group is null)
            return null;
        var children = new List<GroupChild>();
        AppendChildren(group, Identity, children, textColors, sourcePath, diagnostics, parseStory, theme);
        // A drawing that yields no children gives null, just as a missing shapelayout does.
        return children.Count == 0
            ? null // an unread diagram renders nothing
            : new AnchoredGroupContent(0, 0, 0, 0, 0, children.Count, children);
    }

    /// <summary>Every primitive under `group`, each mapped to its frame in the group coordinate space.</summary>
    private static void AppendChildren(OpenXmlElement group, Func<long, long, long, long, ChildFrame> map, List<GroupChild> children, DiagramTextColors textColors, string sourcePath, List<Diagnostic> diagnostics, StoryParser? parseStory, ThemeColors theme)
    {
        foreach (var child in group.ChildElements)
        {
            switch (child.LocalName)
            {
                case "shape" or "roundrect" or "rect" or "oval" or "line":
                    AppendShape(child, map, children, textColors, sourcePath, diagnostics, parseStory, theme);
                    break;
                case "group":
                    var xfrm = child.ChildElements.FirstOrDefault(e => e.LocalName == "xfrm");
                    // The group's own frame is mapped through the parent transform before the
                    // nested transform is built from it.
                    var childFrame = Frame(xfrm, map);
                    // nested `chOff`/`chExt`: the child space is offset and scaled onto the group's frame.
                    if (childFrame is { } groupFrame
                        && xfrm?.ChildElements.FirstOrDefault(e => e.LocalName == "chExt") is { HasAttributes: true } chExt
                        && xfrm.ChildElements.FirstOrDefault(e => e.LocalName == "chOff") is { HasAttributes: true } chOff)
                    {
                        var extAttrs = chExt.GetAttributes(); var offAttrs = chOff.GetAttributes();
                        var childWidth = long.TryParse(extAttrs[0].Value, out var cw) ? cw : 0; var childHeight = extAttrs.Count > 1 && long.TryParse(extAttrs[1].Value, out var ch) ? ch : 0;
                        var offX = long.TryParse(offAttrs[0].Value, out var ox) ? ox : 0; var offY = offAttrs.Count > 1 && long.TryParse(offAttrs[1].Value, out var oy) ? oy : 0;
                        // A zero or unreadable child extent keeps a scale of 1. Example: a frame
                        // 2000 wide over chExt 1000 gives sx = 2.
                        var sx = childWidth != 0 ? ((double)groupFrame.Width / childWidth) : 1; var sy = childHeight != 0 ? ((double)groupFrame.Height / childHeight) : 1;
                        // Child coordinates are shifted by chOff, scaled, then moved to the group
                        // frame's origin. Example: x 1500, chOff 1000, sx 2, frame X 300 gives
                        // 1300.
                        AppendChildren(child, (x, y, cx, cy) => new((long)((x - offX) * sx + groupFrame.X), (long)((y - offY) * sy + groupFrame.Y), (long)(cx * sx), (long)(cy * sy)), children, textColors, sourcePath, diagnostics, parseStory, theme);
                    }
                    else
                        AppendChildren(child, map, children, textColors, sourcePath, diagnostics, parseStory, theme);
                    break;
            }
        }
    }

    private static void AppendShape(OpenXmlElement shape, Func<long, long, long, long, ChildFrame> map, List<GroupChild> children, DiagramTextColors textColors, string sourcePath, List<Diagnostic> diagnostics, StoryParser? parseStory, ThemeColors theme)
    {
    }

    /// <summary>A shape's frame, extents mapped through the group space (tilt dropped).</summary>
    private static ChildFrame? Frame(OpenXmlElement? xfrm, Func<long, long, long, long, ChildFrame> map)
    {
        var off = xfrm?.ChildElements.FirstOrDefault(e => e.LocalName == "off");
        var extent = xfrm?.ChildElements.FirstOrDefault(e => e.LocalName == "ext");
        // Either element missing gives no frame; an unparsable number becomes 0. Off and ext are
        // each read as their first two attributes in order.
        return off is not { HasAttributes: true } || extent is not { HasAttributes: true } ? null :
            map(long.TryParse(off.GetAttributes()[0].Value, out var x) ? x : 0, long.TryParse(off.GetAttributes()[1].Value, out var y) ? y : 0, long.TryParse(extent.GetAttributes()[0].Value, out var cx) ? cx : 0, long.TryParse(extent.GetAttributes()[1].Value, out var cy) ? cy : 0);
    }
}
