/*
 * Walks a laid-out frame tree and returns a copy in which automatic-color text is recolored for
 * contrast, handing back the very same instances wherever nothing changed. Each public Apply feeds
 * ApplyList, which sends paragraphs and tables down a chain where the surface is narrowed step by
 * step (cell shading, then paragraph shading, then run shading). That surface decides whether
 * automatic runs and math marks turn white. Text boxes, shapes and group children restart from
 * their own solid fill, and a non-black font ref color is forced onto their automatic runs. A
 * parent record is rebuilt only when a child list comes back as a new instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Resolves unset text color over dark surfaces for automatic (black) runs.
/// </summary>
internal static class AutoColorContrastResolver
{
    public static IReadOnlyList<BlockFrame> Apply(
        IReadOnlyList<BlockFrame> blocks,
        ColorRgb? pageBackground = null) =>
        ApplyList(blocks, pageBackground);

    public static TableFrame Apply(TableFrame table, ColorRgb? pageBackground = null) =>
        RewriteTable(table, pageBackground);

    public static FootnoteAreaFrame Apply(FootnoteAreaFrame area, ColorRgb? pageBackground = null)
    {
        // Each note's blocks are rewritten against the page background, and a note record is
        // recreated only when its block list came back changed.
        var notes = RewriteList(area.Notes, note =>
        {
            var blocks = ApplyList(note.Blocks, pageBackground);
            return ReferenceEquals(blocks, note.Blocks) ? note : note with { Blocks = blocks };
        });
        return ReferenceEquals(notes, area.Notes) ? area : area with { Notes = notes };
    }

    /// <summary>
    /// Floating canvas sits over the page background, not the paragraph that anchored it, so
    /// seed inner runs from the text-box / shape fill. A black font ref color is treated as
    /// unset and omitted from the contrast seed just like an unfilled text box.
    /// </summary>
    public static FloatingObjectFrame Apply(FloatingObjectFrame floating)
    {
        // Only this object's solid fill seeds the surface; with no solid fill the surface is null,
        // so inner paragraphs judge darkness from their own shading alone.
        var surface = AnchoredObjectFill(floating.Source.Content);
        // The font ref color is passed in the inheritedCellBackground slot, so when present it
        // overrides the dark-surface test for every automatic run inside, including runs in nested
        // table cells.
        var children = ApplyList(floating.Children, surface, AnchoredObjectFontRef(floating.Source.Content));
        // Group children recurse through RewriteGroupChild, each seeded from its own fill rather
        // than from this object's.
        var groupChildren = RewriteList(floating.GroupChildren, RewriteGroupChild);
        return ReferenceEquals(children, floating.Children) && ReferenceEquals(groupChildren, floating.GroupChildren)
            ? floating
            : floating with { Children = children, GroupChildren = groupChildren };
    }

    private static IReadOnlyList<BlockFrame> ApplyList(
        IReadOnlyList<BlockFrame> blocks,
        ColorRgb? pageBackground,
        ColorRgb? inheritedCellBackground = null) =>
        RewriteList(blocks, block => RewriteBlock(block, pageBackground, inheritedCellBackground));

    private static BlockFrame RewriteBlock(
        BlockFrame block,
        ColorRgb? pageBackground,
        ColorRgb? inheritedCellBackground = null)
    {
        return block switch
        {
            ParagraphFrame paragraph => RewriteParagraph(paragraph, pageBackground, inheritedCellBackground),
            TableFrame table => RewriteTable(table, pageBackground, inheritedCellBackground),
            _ => block
        };
    }

    private static BlockFrame RewriteParagraph(
        ParagraphFrame paragraph,
        ColorRgb? pageBackground,
        ColorRgb? inheritedCellBackground)
    {
        var shading = ColorRgb.FromHex(paragraph.Paragraph.Properties.ShadingFillHex);
        var surface = shading ?? pageBackground;
        // A null surface counts as not dark: an unshaded paragraph on a null page background gives
        // false, and its runs can then only be whitened by their own dark shading.
        var onDarkSurface = surface is { IsDarkBackground: true };
        var lines = RewriteList(paragraph.ParagraphLines, line =>
            RewriteLine(line, onDarkSurface, inheritedCellBackground));
        return ReferenceEquals(lines, paragraph.ParagraphLines)
            ? paragraph
            : paragraph with { ParagraphLines = lines };
    }

    private static LineFrame RewriteLine(LineFrame line, bool onDarkSurface, ColorRgb? inheritedCellBackground)
    {
        var runs = RewriteList(line.Runs, r => ApplyAutoColor(r, onDarkSurface, inheritedCellBackground));
        // Math zones are rewritten only when the paragraph surface is dark, since run shading is
        // not consulted for them.
        var mathZones = onDarkSurface
            ? RewriteList(line.MathZones, ApplyAutoColor)
            : line.MathZones;
        // Inline text boxes and shapes are rewritten whatever this line's surface is, because they
        // take their surface from their own fill.
        var panels = RewriteList(line.TextBoxes, RewriteTextBox);
        var shapes = RewriteList(line.Shapes, RewriteShape);
        return ReferenceEquals(runs, line.Runs) && ReferenceEquals(mathZones, line.MathZones)
            && ReferenceEquals(panels, line.TextBoxes) && ReferenceEquals(shapes, line.Shapes)
            ? line
            : line with { Runs = runs, MathZones = mathZones, TextBoxes = panels, Shapes = shapes };
    }

    private static RunFrame ApplyAutoColor(
        RunFrame run,
        bool paragraphOnDarkSurface,
        ColorRgb? inheritedCellBackground)
    {
        // An inherited color wins outright: automatic runs take it and are marked non-automatic,
        // explicit-color runs are kept, and neither run shading nor the paragraph surface is
        // consulted.
        if (inheritedCellBackground is { } cellBackground)
        {
            if (!run.Style.AutomaticColor)
            {
                return run;
            }

            return run with
            {
                Style = run.Style with
                {
                    Color = cellBackground,
                    AutomaticColor = false
                }
            };
        }

        // Run shading, when set, replaces the paragraph verdict in both directions, so a run with
        // light shading inside a dark paragraph keeps its color.
        var onDark = run.Style.ShadingColor is { } shading
            ? shading.IsDarkBackground
            : paragraphOnDarkSurface;
        // A run that is already white comes back as the same instance, so RewriteList sees no
        // change; a whitened run keeps AutomaticColor set to true.
        if (!onDark || !run.Style.AutomaticColor || run.Style.Color == ColorRgb.White)
        {
            return run;
        }

        return run with
        {
            Style = run.Style with { Color = ColorRgb.White }
        };
    }

    private static InlineTextBoxFrame RewriteTextBox(InlineTextBoxFrame panel)
    {
        // Each inline text box restarts from its own fill and font ref color, discarding the
        // surrounding paragraph's surface.
        var children = ApplyList(panel.Children, AnchoredObjectFill(panel.Content), AnchoredObjectFontRef(panel.Content));
        return ReferenceEquals(children, panel.Children) ? panel : panel with { Children = children };
    }

    private static InlineShapeFrame RewriteShape(InlineShapeFrame shape)
    {
        var surface = AnchoredObjectFill(shape.Content);
        var children = ApplyList(shape.Children, surface, AnchoredObjectFontRef(shape.Content));
        var groupChildren = RewriteList(shape.GroupChildren, RewriteGroupChild);
        return ReferenceEquals(children, shape.Children) && ReferenceEquals(groupChildren, shape.GroupChildren)
            ? shape
            : shape with { Children = children, GroupChildren = groupChildren };
    }

    private static GroupChildFrame RewriteGroupChild(GroupChildFrame child)
    {
        var surface = AnchoredObjectFill(child.Content);
        var children = ApplyList(child.Children, surface, AnchoredObjectFontRef(child.Content));
        var groupChildren = RewriteList(child.GroupChildren, RewriteGroupChild);
        return ReferenceEquals(children, child.Children) && ReferenceEquals(groupChildren, child.GroupChildren)
            ? child
            : child with { Children = children, GroupChildren = groupChildren };
    }

    private static ColorRgb? AnchoredObjectFill(AnchoredObjectContent content)
    {
        var fill = content switch
        {
            AnchoredTextBoxContent textBox => textBox.Fill,
            AnchoredShapeContent shape => shape.Fill,
            _ => null
        };
        // Only a Solid fill carrying a hex value yields a color; other fill kinds, a missing hex,
        // or content that is neither a text box nor a shape give null, meaning no dark surface.
        return fill is { Kind: ShapeFillKind.Solid, ColorHex: { } hex } ? ColorRgb.FromHex(hex) : null;
    }

    /// <summary>
    /// DOCX-i29: a black font ref color is treated as unset, so contrast is not seeded from it.
    /// Non-black explicit colors ride through unchanged.
    /// </summary>
    private static ColorRgb? AnchoredObjectFontRef(AnchoredObjectContent content)
    {
        // Only text box content can supply a color here; shape content, an unset font ref color or
        // black all give null, so their runs fall back to the surface test.
        return content is AnchoredTextBoxContent textBox && textBox.FontRefColor is { } color
            && color != ColorRgb.Black ? color : null;
    }

    private static MathZoneFrame ApplyAutoColor(MathZoneFrame zone)
    {
        // Glyphs and rules are value types, so changes are detected by equality; returning the
        // unmodified glyph when it is non-automatic or already white keeps it equal and avoids a
        // copy.
        var glyphs = RewriteValueList(zone.Glyphs, glyph =>
        {
            if (!glyph.AutomaticColor || glyph.Color == ColorRgb.White)
            {
                return glyph;
            }

            var map = glyph with { Color = ColorRgb.White };
            return map;
        });
        var rules = RewriteValueList(zone.Rules, rule =>
        {
            if (!rule.AutomaticColor || rule.Color == ColorRgb.White)
            {
                return rule;
            }

            var map = rule with { Color = ColorRgb.White };
            return map;
        });
        return ReferenceEquals(glyphs, zone.Glyphs) && ReferenceEquals(rules, zone.Rules)
            ? zone
            : zone with { Glyphs = glyphs, Rules = rules };
    }

    private static TableFrame RewriteTable(
        TableFrame table,
        ColorRgb? pageBackground,
        ColorRgb? inheritedCellBackground = null)
    {
        var rows = RewriteList(table.Rows, row =>
        {
            var cells = RewriteList(row.Cells, cell =>
            {
                // Cell shading replaces the page background as the surface for the cell's blocks,
                // while a paragraph inside still prefers its own shading over the cell's.
                var cellShading = ColorRgb.FromHex(cell.Cell.Properties.ShadingFillHex);
                var surface = cellShading ?? pageBackground;
                // The inherited color passes through unchanged, so a font ref color from an
                // enclosing text box reaches runs in nested tables too.
                var cellBlocks = ApplyList(cell.Blocks, surface, inheritedCellBackground);
                return ReferenceEquals(cellBlocks, cell.Blocks) ? cell : cell with { Blocks = cellBlocks };
            });
            return ReferenceEquals(cells, row.Cells) ? row : row with { Cells = cells };
        });
        return ReferenceEquals(rows, table.Rows) ? table : table with { Rows = rows };
    }

    /// <summary>
    /// Copy-on-write map: no list is allocated until an item changes, so callers can use
    /// ReferenceEquals on the result to skip rebuilding their parent record.
    /// </summary>
    private static IReadOnlyList<T> RewriteList<T>(IReadOnlyList<T> items, Func<T, T> rewrite)
        where T : class
    {
        List<T>? rewritten = null;
        for (var i = 0; i < items.Count; i++)
        {
            var item = rewrite(items[i]);
            // On the first changed item the untouched prefix is copied; for [a, b, c] where only b
            // changes, the copy starts as [a] at i = 1, then gets b' and c.
            if (!ReferenceEquals(item, items[i]) && rewritten is null)
            {
                rewritten = items.Take(i).ToList();
            }

            rewritten?.Add(item);
        }

        // When no item changed, including for an empty list, the input instance itself is
        // returned.
        return rewritten ?? items;
    }

    private static IReadOnlyList<T> RewriteValueList<T>(IReadOnlyList<T> items, Func<T, T> rewrite)
        where T : struct
    {
        List<T>? rewritten = null;
        for (var i = 0; i < items.Count; i++)
        {
            var item = rewrite(items[i]);
            // Value items are compared with the default equality comparer instead of by reference,
            // so a rewrite that returns an equal value counts as unchanged.
            if (!EqualityComparer<T>.Default.Equals(item, items[i]) && rewritten is null)
            {
                rewritten = items.Take(i).ToList();
            }

            rewritten?.Add(item);
        }

        return rewritten ?? items;
    }
}
