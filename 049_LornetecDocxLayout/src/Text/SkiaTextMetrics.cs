using Lornetec.Docx.Layout.Model;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Text;

/// <summary>
/// Positions a run's glyphs: through the shaper when the script, the direction, ligatures or
/// kerning require it, otherwise from the font's own glyph widths. Character spacing, character
/// scale and the justification space expansion are applied through <see cref="AdvanceComposer"/>.
/// </summary>
internal static class SkiaTextMetrics
{
    /// <summary>
    /// Glyph ids and origins for <paramref name="text"/> in <paramref name="font"/>, laid out from
    /// <paramref name="x"/> on <paramref name="baseline"/>. An odd bidi <paramref name="level"/> shapes the run right to left.
    /// </summary>
    public static PositionedGlyphRun PositionGlyphs(string text, SKFont font, RunProperties style, double x, double baseline, ITextShaper shaper, double spaceExpansion = 0, byte level = 0)
    {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentNullException.ThrowIfNull(font);
        ArgumentNullException.ThrowIfNull(style);
        ArgumentNullException.ThrowIfNull(shaper);

        var characterSpacing = style.CharacterSpacing;
        // The character scale resolved against the font the glyphs are sized for.
        var characterScale = CharacterScaling.EffectiveScale(font.Typeface, style.CharacterScale);
        // An odd bidi level is a right-to-left embedding level.
        var rightToLeft = (level & 1) != 0;

        // Complex scripts and right-to-left runs always take the shaped path.
        if (ComplexScript.RequiresShaping(text) || rightToLeft)
        {
            // An odd level forces right to left; an even level still takes the direction the text
            // itself reports.
            var direction = rightToLeft ? TextDirection.RightToLeft : ComplexScript.DirectionOf(text);
            return FromShapedRun(shaper.Shape(
                text, font.Typeface, style.FontSize, direction,
                style.KerningEnabled, style.Ligatures),
                text, x, baseline, spaceExpansion, characterSpacing, characterScale);
        }

        // A run with ligatures enabled is shaped so the ligatures form.
        if (style.LigaturesEnabled)
        {
            return FromShapedRun(shaper.Shape(
                text, font.Typeface, style.FontSize, TextDirection.LeftToRight,
                style.KerningEnabled, style.Ligatures),
                text, x, baseline, spaceExpansion, characterSpacing, characterScale);
        }

        // A kerned run takes its advances from the shaper and keeps the font's own glyph ids
        // where the two buffers can be paired.
        if (style.KerningEnabled)
        {
            var shapedRun = shaper.Shape(text, font.Typeface, style.FontSize);
            var shapedGlyphIds = font.GetGlyphs(text);
            // Pairing needs one font glyph per code unit and shaped clusters that ascend over
            // whitespace-only gaps; any other buffer falls through to the index pairing below.
            if (TryFromShapedClusters(
                    shapedRun, shapedGlyphIds, text, x, baseline,
                    spaceExpansion, characterSpacing, characterScale, out var positioned))
            {
                return positioned;
            }
            // When the pairing fails but the counts still match, the font's ids take the shaped
            // pens by index; otherwise the shaped glyphs are placed on their own, without
            // justification, text or clusters.
            return shapedGlyphIds.Length == shapedRun.Glyphs.Count
                ? FromShapedRun(shapedRun, shapedGlyphIds, text, x, baseline, spaceExpansion, characterSpacing, characterScale)
                : FromShapedRunPerCharacter(shapedRun, x, baseline, characterSpacing, characterScale);
        }

        var glyphIds = font.GetGlyphs(text);
        var glyphWidths = font.GetGlyphWidths(glyphIds);
        var positionsByGlyph = new SKPoint[glyphIds.Length];
        var y = (float)baseline;

        // Only a buffer with one glyph per code unit can be tested character by character for
        // expandable spaces.
        var component = glyphIds.Length == text.Length;
        // With a glyph count that differs from the text length no widening is applied at all, so
        // justification has no effect on such a run.
        var expand = spaceExpansion != 0 && component;
        var advances = new AdvanceComposer(x, characterSpacing, expand ? spaceExpansion : 0, characterScale);
        for (var i = 0; i < glyphIds.Length; i++)
        {
            // A character the face has no glyph for takes its fixed-width space advance where it has one.
            var advance = i < glyphWidths.Length ? (double)glyphWidths[i] : 0;
            // Only valid when glyphs map one to one to code units, since text[i] must be the
            // character of glyph i; glyph id 0 is the face's missing glyph.
            if (component && glyphIds[i] == 0 && FixedWidthSpaces.AdvancePoints(text[i], font.Size) is { } substitute)
            {
                advance = substitute;
            }

            var expandable = expand && LayoutWhitespace.IsExpandable(text[i]);
            positionsByGlyph[i] = new SKPoint((float)advances.Place(i, advance, expandable), y);
        }

        return new PositionedGlyphRun(glyphIds, positionsByGlyph, advances.Width, text, ClustersFor(text, glyphIds.Length));
    }

    /// <summary>Lays a run's shaped glyphs out by their cluster values, adding each glyph's shaping offsets at its pen. The run carries
    /// <paramref name="text"/> and the UTF-8 cluster offsets of its glyphs, or neither when a cluster value names no character position of the text.</summary>
    private static PositionedGlyphRun FromShapedRun(ShapedRun shaped, string text, double x, double baseline, double spaceExpansion, double characterSpacing, double characterScale)
    {
        var glyphIds = new ushort[shaped.Glyphs.Count];
        var positionsByGlyph = new SKPoint[shaped.Glyphs.Count];
        var advances = new AdvanceComposer(x, characterSpacing, spaceExpansion, characterScale);
        for (var i = 0; i < shaped.Glyphs.Count; i++)
        {
            var glyph = shaped.Glyphs[i];
            glyphIds[i] = glyph.GlyphId;
            // A glyph whose cluster names an expandable character is widened by the justification spacing.
            var expandable = spaceExpansion != 0 &&
                            glyph.Cluster >= 0 &&
                            glyph.Cluster < text.Length &&
                            LayoutWhitespace.IsExpandable(text[glyph.Cluster]);
            var pen = advances.Place(glyph.Cluster, glyph.XAdvancePoints, expandable);
            positionsByGlyph[i] = new SKPoint(
                (float)(pen + glyph.XOffsetPoints),
                (float)(baseline - glyph.YOffsetPoints));
        }

        var clusters = ClusterPositionsFrom(text, shaped.Glyphs);
        return clusters.Length != 0
            ? new PositionedGlyphRun(glyphIds, positionsByGlyph, advances.Width, text, clusters)
            : new PositionedGlyphRun(glyphIds, positionsByGlyph, advances.Width);
    }

    /// <summary>The UTF-8 byte offset of every glyph's cluster in <paramref name="text"/>, or no positions when a cluster value descends or lies outside the text.</summary>
    private static uint[] ClusterPositionsFrom(string text, IReadOnlyList<ShapedGlyph> glyphs)
    {
        // The byte offset before each character position; both units of a surrogate pair share one.
        var bytesBefore = new uint[text.Length + 1];
        var bytes = 0u;
        for (var position = 0; position < text.Length; position++)
        {
            bytesBefore[position] = bytes;
            // A surrogate pair is one scalar of four UTF-8 bytes; a lone surrogate is measured on
            // its own unit.
            bytes += char.IsHighSurrogate(text[position]) && position + 1 < text.Length && char.IsLowSurrogate(text[position + 1])
                ? 4u
                : (uint)System.Text.Encoding.UTF8.GetByteCount(text.AsSpan(position, 1));
            if (char.IsHighSurrogate(text[position]) && position + 1 < text.Length && char.IsLowSurrogate(text[position + 1]))
            {
                // The low surrogate gets the same offset as its high surrogate, so a cluster
                // naming either unit maps to the start of the scalar.
                bytesBefore[position + 1] = bytesBefore[position];
                position++;
            }
        }
        // The end slot lets a cluster equal to text.Length map to the total byte count.
        bytesBefore[text.Length] = bytes;

        var clusters = new uint[glyphs.Count];
        var previous = int.MinValue;
        for (var i = 0; i < glyphs.Count; i++)
        {
            var value = glyphs[i].Cluster;
            // Cluster values must ascend.
            if (value < previous)
            {
                return [];
            }
            // Valid cluster values are in [0, text.Length].
            if (value < 0 || value > text.Length)
            {
                return [];
            }

            clusters[i] = bytesBefore[value];
            previous = value;
        }
        return clusters;
    }

    /// <summary>Lays a run's shaped glyphs out by their cluster values without justification spacing and without carrying text or clusters.</summary>
    private static PositionedGlyphRun FromShapedRunPerCharacter(ShapedRun shaped, double x, double baseline, double characterSpacing = 0, double characterScale = 1)
    {
        var glyphIds = new ushort[shaped.Glyphs.Count];
        var positionsByGlyph = new SKPoint[shaped.Glyphs.Count];
        var advances = new AdvanceComposer(x, characterSpacing, 0, characterScale);
        for (var i = 0; i < shaped.Glyphs.Count; i++)
        {
            var glyph = shaped.Glyphs[i];
            glyphIds[i] = glyph.GlyphId;
            var pen = advances.Place(glyph.Cluster, glyph.XAdvancePoints, whitespace: false);
            positionsByGlyph[i] = new SKPoint(
                (float)(pen + glyph.XOffsetPoints),
                (float)(baseline - glyph.YOffsetPoints));
        }

        return new PositionedGlyphRun(glyphIds, positionsByGlyph, advances.Width);
    }

    /// <summary>Positions the font's own <paramref name="glyphIds"/> at the pens of the shaped glyphs paired with them by index.</summary>
    private static PositionedGlyphRun FromShapedRun(ShapedRun shaped, ushort[] glyphIds, string text, double x, double baseline, double spaceExpansion = 0, double characterSpacing = 0, double characterScale = 1)
    {
        var positionsByGlyph = new SKPoint[shaped.Glyphs.Count];
        var advances = new AdvanceComposer(x, characterSpacing, spaceExpansion, characterScale);
        for (var i = 0; i < shaped.Glyphs.Count; i++)
        {
            var glyph = shaped.Glyphs[i];
            // Unlike the other overload, a negative cluster is not checked here, so callers must
            // pass clusters that are never below zero.
            var expandable = glyph.Cluster < text.Length && LayoutWhitespace.IsExpandable(text[glyph.Cluster]);
            var pen = advances.Place(glyph.Cluster, glyph.XAdvancePoints, expandable);
            positionsByGlyph[i] = new SKPoint(
                (float)(pen + glyph.XOffsetPoints),
                (float)(baseline - glyph.YOffsetPoints));
        }

        return new PositionedGlyphRun(glyphIds, positionsByGlyph, advances.Width, text, ClustersFor(text, glyphIds.Length));
    }

    /// <summary>
    /// Positions the font's own glyphs, one per character of <paramref name="text"/>, from a shaped buffer whose clusters name
    /// character positions. A character named by a cluster takes that glyph's pen, offsets and scaled advance; whitespace characters
    /// no cluster names share the advance up to the next cluster's pen evenly. Returns false when the buffer is not of that shape:
    /// the glyph ids do not match the text one to one, a cluster does not ascend, a skipped character is not whitespace, or glyphs remain.
    /// </summary>
    private static bool TryFromShapedClusters(ShapedRun shaped, ushort[] glyphIds, string text, double x, double baseline, double spaceExpansion, double characterSpacing, double characterScale, out PositionedGlyphRun positioned)
    {
        positioned = new PositionedGlyphRun([], [], 0);
        if (glyphIds.Length != text.Length)
        {
            return false;
        }

        // The composed pen of every shaped glyph, used as the boundary for characters no cluster names.
        var penOf = new double[shaped.Glyphs.Count];
        var advances = new AdvanceComposer(x, characterSpacing, 0, characterScale);
        for (var i = 0; i < shaped.Glyphs.Count; i++)
        {
            penOf[i] = advances.Place(shaped.Glyphs[i].Cluster, shaped.Glyphs[i].XAdvancePoints, false);
        }
        var width = advances.Width;

        var positions = new SKPoint[text.Length];
        // penX includes the justification widening and places glyphs; advancePenX omits it and is
        // compared against the natural pens in penOf.
        double penX = x, advancePenX = x;
        var clusterOf = 0;
        var slot = 0;
        var previousCluster = int.MinValue;
        while (slot < text.Length)
        {
            if (clusterOf < shaped.Glyphs.Count && shaped.Glyphs[clusterOf].Cluster == slot)
            {
                var glyph = shaped.Glyphs[clusterOf++];
                // Character spacing is added once per new cluster, never before the first one and
                // never between glyphs of one cluster.
                if (characterSpacing != 0 && previousCluster != int.MinValue && glyph.Cluster != previousCluster)
                {
                    penX += characterSpacing;
                    advancePenX += characterSpacing;
                }

                positions[slot] = new SKPoint(
                    (float)(penX + glyph.XOffsetPoints),
                    (float)(baseline - glyph.YOffsetPoints));
                var advance = characterScale == 1 ? glyph.XAdvancePoints : glyph.XAdvancePoints * characterScale;
                penX += advance;
                advancePenX += advance;
                if (spaceExpansion != 0 && LayoutWhitespace.IsExpandable(text[slot]))
                {
                    penX += spaceExpansion;
                }

                previousCluster = glyph.Cluster;
                slot++;
                continue;
            }

            var end = clusterOf < shaped.Glyphs.Count ? shaped.Glyphs[clusterOf].Cluster : text.Length;
            // A cluster behind the current slot means the clusters do not ascend, so the buffer is
            // not of the expected shape.
            if (end <= slot)
            {
                return false;
            }

            for (var i = slot; i < end; i++)
            {
                // Only whitespace may lack a glyph of its own; any other unnamed character rejects
                // the pairing.
                if (!char.IsWhiteSpace(text[i]))
                {
                    return false;
                }
            }

            // The characters up to the next cluster divide the advance up to that cluster's pen evenly.
            var boundary = clusterOf < penOf.Length ? penOf[clusterOf] : x + width;
            var characters = end - slot;
            // For example, two spaces with advancePenX at 10 and the next pen at 16 each take a
            // share of 3.
            var share = (boundary - advancePenX) / characters;
            for (var i = 0; i < characters; i++)
            {
                positions[slot++] = new SKPoint((float)penX, (float)baseline);
                penX += share;
                advancePenX += share;
                // Every whitespace in a gap is widened, including non-break spaces, unlike the
                // named-cluster branch above.
                if (spaceExpansion != 0)
                {
                    penX += spaceExpansion;
                }
            }

            if (clusterOf < shaped.Glyphs.Count)
            {
                previousCluster = shaped.Glyphs[clusterOf].Cluster;
            }
        }

        // Glyphs left after the last slot mean clusters repeated or went past the text, so the
        // pairing is rejected.
        if (clusterOf != shaped.Glyphs.Count)
        {
            return false;
        }

        positioned = new PositionedGlyphRun(glyphIds, positions, width + (penX - advancePenX), text, ClustersFor(text, glyphIds.Length));
        return true;
    }

    /// <summary>The number of distinct consecutive cluster values in <paramref name="glyphs"/>.</summary>
    internal static int CountClusters(IReadOnlyList<ShapedGlyph> glyphs)
    {
        var count = 0;
        var previous = int.MinValue;
        for (var i = 0; i < glyphs.Count; i++)
        {
            if (glyphs[i].Cluster != previous)
            {
                count++;
                previous = glyphs[i].Cluster;
            }
        }
        return count;
    }

    /// <summary>The UTF-8 byte offset of every code unit of <paramref name="text"/>, or none when the glyph count does not match the text one to one.</summary>
    private static uint[] ClustersFor(string text, int glyphCount)
    {
        // Per-code-unit offsets only make sense when glyph i stands for code unit i.
        if (glyphCount != text.Length)
        {
            return [];
        }

        var clusters = new uint[glyphCount];
        var bytes = 0u;
        for (var i = 0; i < clusters.Length; i++)
        {
            clusters[i] = bytes;
            // Each unit is counted alone, so each half of a surrogate pair counts as a separate
            // replaced character rather than four bytes together.
            bytes += (uint)System.Text.Encoding.UTF8.GetByteCount(text.AsSpan(i, 1));
        }
        return clusters;
    }
}
