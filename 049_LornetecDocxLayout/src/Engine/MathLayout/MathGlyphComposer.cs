using Lornetec.Docx.Layout.Model;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Engine.MathLayout;

/// <summary>Turns single math glyphs into <see cref="MathFragment"/>s: plain glyphs, native vertical size variants,
/// and glyph-part assemblies for stretchy delimiters and radical signs.</summary>
internal sealed class MathGlyphComposer
{
    private readonly SKTypeface _mathTypeface;
    private readonly MathFontMetrics _metrics;

    public MathGlyphComposer(SKTypeface mathTypeface, MathFontMetrics metrics)
    {
        _mathTypeface = mathTypeface;
        _metrics = metrics;
    }

    /// <summary>Composes one math glyph at em size <paramref name="em"/> (in points) into a fragment carrying its
    /// advance, ink extents and italic correction (empty fragment for glyph 0).</summary>
    public MathFragment ComposeGlyph(ushort glyphId, double em, Model.ColorRgb color)
    {
        if (glyphId == 0)
        {
            return MathFragment.Empty();
        }

        using SKFont font = new(_mathTypeface, (float)em, scaleX: 1f, skewX: 0);
        ushort[] glyphs = [glyphId];
        // Skia reports bounds with y down, so a negative Top is ink above the baseline and is
        // negated for Ascent.
        float[] advances = font.GetGlyphWidths(glyphs, out SKRect[] bounds);

        MathFragment fragment = new()
        {
            Width = advances[0],
            Ascent = -bounds[0].Top,
            Descent = bounds[0].Bottom,
            ItalicCorrection = _metrics.ItalicCorrection(glyphId, em),
        };
        // The glyph sits at the fragment origin; callers shift it with Place.
        fragment.Glyphs.Add(new MathGlyph(glyphId, 0, 0, em, advances[0], color, _mathTypeface));
        return fragment;
    }

    /// <summary>Advance and ink metrics (point extents, y up) of one glyph at an em size, for composing inline pieces.</summary>
    public (double Advance, double Ascent, double Descent) GlyphInk(ushort glyphId, double em)
    {
        using SKFont font = new(_mathTypeface, (float)em, scaleX: 1f, skewX: 0);
        ushort[] glyphs = [glyphId];
        float[] advances = font.GetGlyphWidths(glyphs, out SKRect[] bounds);
        // An empty result falls back to zero metrics rather than indexing an empty array.
        return advances.Length == 0
            ? (0, 0, 0)
            : (advances[0], -bounds[0].Top, bounds[0].Bottom);
    }

    /// <summary>Composes a stretchy vertical delimiter (or radical sign) whose ink spans <paramref name="target"/>
    /// points (height plus depth): the smallest native size variant that reaches the target; then a glyph-part
    /// assembly; finally the largest variant (or the bare glyph) when neither suffices.</summary>
    public MathFragment ComposeStretchyVertical(ushort glyph, double target, double em, Model.ColorRgb color)
    {
        MathFragment fragment = new();
        if (glyph == 0)
        {
            return fragment;
        }

        IReadOnlyList<MathGlyphVariant> variants = _metrics.VerticalVariants(glyph, em);
        // Falls back to the bare glyph when the font has no variants for it.
        ushort best = glyph;
        bool fits = false;
        if (variants.Count > 0)
        {
            best = variants[0].Glyph;
            // Variants are walked in order, so the first that reaches the target wins; if none
            // does, best ends as the last one.
            foreach (MathGlyphVariant variant in variants)
            {
                best = variant.Glyph;
                if (variant.AdvancePoints >= target)
                {
                    fits = true;
                    break;
                }
            }
        }

        // An assembly is tried only when no variant reaches the target; if it cannot be built, the
        // largest variant or bare glyph is used.
        if (!fits && ComposeAssembly(fragment, glyph, target, em, color))
        {
            return fragment;
        }

        (double advance, double ascent, double descent) = GlyphInk(best, em);
        fragment.Glyphs.Add(new MathGlyph(best, 0, 0, em, advance, color, _mathTypeface));
        fragment.Width = advance;
        fragment.Ascent = ascent;
        fragment.Descent = descent;
        return fragment;
    }

    /// <summary>Composes a vertical glyph-part assembly reaching <paramref name="target"/>: the part sequence from
    /// <see cref="ResolveAssembly"/>, stacked in points from the bottom (which is the baseline). False when the font
    /// carries no assembly data for the glyph.</summary>
    private bool ComposeAssembly(MathFragment fragment, ushort glyph, double target, double em, Model.ColorRgb color)
    {
        IReadOnlyList<MathAssemblyPart> parts = _metrics.VerticalAssembly(glyph, em);
        if (parts.Count == 0)
        {
            return false;
        }

        // A negative overlap from the font is clamped to 0 so parts never drift apart.
        double overlap = Math.Max(0, _metrics.MinConnectorOverlap(em));
        List<MathAssemblyPart> sequence = ResolveAssembly(parts, target, overlap);
        if (sequence.Count == 0)
        {
            return false;
        }

        // Parts stack upward from the baseline, so the whole assembly has no depth below it beyond
        // the bottom part's own.
        double y = 0, width = 0;
        for (int i = 0; i < sequence.Count; i++)
        {
            MathFragment part = ComposeGlyph(sequence[i].Glyph, em, color);
            fragment.Place(part, 0, y);
            width = Math.Max(width, part.Width);
            if (i + 1 < sequence.Count)
            {
                // Each joint overlaps by the smallest of the font's minimum overlap and the two
                // facing connector lengths.
                double allowed = Math.Min(overlap, Math.Min(sequence[i].EndConnectorPoints, sequence[i + 1].StartConnectorPoints));
                // The next part starts at this part's full advance less that overlap, e.g. advance
                // 10 and overlap 2 gives the next part 8 higher.
                y += sequence[i].FullAdvancePoints - allowed;
            }
        }

        // Width is the widest part because all parts share X 0.
        fragment.Width = width;
        return true;
    }

    /// <summary>Expands the assembly parts, repeating each extender one more time per step (up to 64 repeats), until
    /// the summed advance less the overlap between neighbours reaches <paramref name="target"/>; without extenders the
    /// parts are used once.</summary>
    private static List<MathAssemblyPart> ResolveAssembly(IReadOnlyList<MathAssemblyPart> parts, double target, double overlap)
    {
        // Without an extender, repeating cannot grow the assembly, so the loop stops after one
        // pass.
        bool hasExtender = false;
        foreach (MathAssemblyPart part in parts)
        {
            if (part.IsExtender)
            {
                hasExtender = true;
                break;
            }
        }

        List<MathAssemblyPart> sequence = [];
        // Repeats stop at 64, so a very large target yields the longest sequence tried even if
        // still short of it.
        for (int repeats = 1; repeats <= 64; repeats++)
        {
            sequence.Clear();
            foreach (MathAssemblyPart part in parts)
            {
                // Every extender in the list repeats the same number of times; other parts appear
                // once.
                int count = part.IsExtender ? repeats : 1;
                for (int n = 0; n < count; n++)
                {
                    sequence.Add(part);
                }
            }

            double length = 0;
            foreach (MathAssemblyPart part in sequence)
            {
                length += part.FullAdvancePoints;
            }

            // This estimate subtracts the full overlap per joint, while placement may overlap
            // less, so the placed height is at least this length.
            length -= overlap * Math.Max(0, sequence.Count - 1);
            if (length >= target || !hasExtender)
            {
                break;
            }
        }

        return sequence;
    }
}
