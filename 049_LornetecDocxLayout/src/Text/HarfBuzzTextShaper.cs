using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using SkiaSharp;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Text;

/// <summary>
/// Production <see cref="ITextShaper"/> — the shared HarfBuzz surface, against the face cached per
/// <see cref="SKTypeface"/> so successive runs in one face pay no re-load. Dispose to release the faces.
/// </summary>
internal sealed class HarfBuzzTextShaper : ITextShaper, IDisposable
{
    /// <summary>
    /// Lazy makes a racing GetOrAdd build at most one face per typeface even when two threads
    /// insert at once.
    /// </summary>
    private readonly ConcurrentDictionary<SKTypeface, Lazy<HarfBuzzSharp.Face>> _faceCache =
        new ConcurrentDictionary<SKTypeface, Lazy<HarfBuzzSharp.Face>>();

    public ShapedRun Shape(string text, SKTypeface typeface, double fontSizePoints)
        => Shape(text, typeface, fontSizePoints, TextDirection.LeftToRight, applyKerning: true);

    /// <param name="text">A single-run string.</param>
    /// <param name="typeface">The resolved face for this run.</param>
    /// <param name="fontSizePoints">Run font size, in points.</param>
    /// <param name="direction">Text direction hint. RTL interacts with HarfBuzz script guessing for Hebrew/Arabic/etc.</param>
    public ShapedRun Shape(string text, SKTypeface typeface, double fontSizePoints, TextDirection direction,
        bool applyKerning, LigatureSets ligatures = LigatureSets.None)
    {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentNullException.ThrowIfNull(typeface);

        // Empty text returns an empty run without loading a face or allocating HarfBuzz objects.
        if (text.Length == 0)
            return new ShapedRun(Array.Empty<ShapedGlyph>(), 0.0);

        var face = GetOrCreateHbFace(typeface);
        using var font = new HarfBuzzSharp.Font(face);

        // A face reporting no units-per-em falls back to 2048 so the scale divisor below is never
        // zero.
        int upem = face.UnitsPerEm > 0 ? face.UnitsPerEm : 2048;
        // Scaling the font to its own units-per-em keeps HarfBuzz positions in font units;
        // dividing by upem then gives points, e.g. 1024 units at 12 pt and upem 2048 is 6 pt.
        font.SetScale(upem, upem);

        using var buffer = new HarfBuzzSharp.Buffer();
        buffer.AddUtf16(text);
        // Guessing fills script and language; the direction set next then overrides the guessed
        // one.
        buffer.GuessSegmentProperties();
        buffer.Direction = direction == TextDirection.RightToLeft
            ? HarfBuzzSharp.Direction.RightToLeft
            : HarfBuzzSharp.Direction.LeftToRight;
        // Shape at HarfBuzz's default cluster level (monotone graphemes): clusters stay in input order, and a
        // ligature or a combining mark shares the cluster of the text it stands for.
        buffer.ClusterLevel = HarfBuzzSharp.ClusterLevel.MonotoneGraphemes;

        font.Shape(buffer, FeaturesFor(ligatures, applyKerning));

        var infos     = buffer.GlyphInfos;
        var positions = buffer.GlyphPositions;
        var shaped    = new ShapedGlyph[infos.Length];
        double scale  = fontSizePoints / upem;
        double width  = 0.0;
        for (int i = 0; i < infos.Length; i++)
        {
            double adv = positions[i].XAdvance * scale;
            // With monotone clusters this is the index of the first UTF-16 unit of the run's text
            // the glyph stands for.
            int cluster = (int)infos[i].Cluster;
            shaped[i] = new ShapedGlyph(
                GlyphId: (ushort)infos[i].Codepoint,
                XAdvancePoints: adv,
                XOffsetPoints: positions[i].XOffset * scale,
                YOffsetPoints: positions[i].YOffset * scale,
                Cluster: cluster);
            // The run width sums advances only; glyph offsets move a glyph without widening the
            // run.
            width += adv;
        }
        return new ShapedRun(shaped, width);
    }

    private HarfBuzzSharp.Face GetOrCreateHbFace(SKTypeface tf) =>
        _faceCache.GetOrAdd(tf, tf => new Lazy<HarfBuzzSharp.Face>(() => LoadHbFace(tf))).Value;

    /// <summary>
    /// Load the <see cref="HarfBuzzSharp.Face"/> for a skia typeface. The typeface's font bytes are pinned
    /// only while HarfBuzz copies them into its own blob, so the face does not depend on the managed array.
    /// </summary>
    private static HarfBuzzSharp.Face LoadHbFace(SKTypeface tf)
    {
        byte[] bytes = OpenTypefaceBytes(tf, out int ttcIndex);
        var pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        try
        {
            // Duplicate mode makes HarfBuzz copy the bytes, which is why the pin can be released
            // in finally right after.
            var blob = new HarfBuzzSharp.Blob(pin.AddrOfPinnedObject(), bytes.Length,
                HarfBuzzSharp.MemoryMode.Duplicate);
            return new HarfBuzzSharp.Face(blob, ttcIndex);
        }
        finally
        {
            pin.Free();
        }
    }

    /// <summary>
    /// The resolved face's font bytes. `SKTypeface.OpenStream` returns `null` where a host has
    /// no font data to hand: the platform's *degenerate* typeface, what `SKTypeface.Default`
    /// turns into where no platform font manager is reachable. The face then exposes nothing to
    /// shape, so this throws and names the environment gap instead of producing empty runs.
    /// </summary>
    private static byte[] OpenTypefaceBytes(SKTypeface tf, out int ttcIndex)
    {
        using SKStreamAsset? stream = tf.OpenStream(out ttcIndex);
        if (stream is null)
            throw new InvalidOperationException(
                $"Cannot shape text: the resolved face exposes no font data (family '{tf.FamilyName}', " +
                $"units-per-em {tf.UnitsPerEm}, {tf.GlyphCount} glyphs). This is the degenerate " +
                "face a host with no usable fonts answers with — check the fonts installed where " +
                "this is running (see spec/features/font-fallback.md).");
        var bytes = new byte[stream.Length];
        // The whole stream is read into an array sized from its length.
        stream.Read(bytes, bytes.Length);
        return bytes;
    }

    public void Dispose()
    {
        foreach (var lazy in _faceCache.Values)
        {
            // Only faces actually created are disposed, so disposal never forces a pending load.
            if (lazy.IsValueCreated) lazy.Value.Dispose();
        }
        // Clearing lets the typeface keys go; a later Shape call would load the faces again.
        _faceCache.Clear();
    }

    // Pre-parsed HarfBuzz feature arrays indexed by `((int)LigatureSets & 15) << 1 | (kern ? 1 : 0)`.
    // `HarfBuzzSharp.Feature.Parse` per glyph-run cost a string-to-int allocation each render; the product is
    // `2^5` immutable values, so build them once and reuse — `Font.Shape` only reads the span.
    private static readonly HarfBuzzSharp.Feature[][] s_featureTable = BuildFeatureTable();

    private static HarfBuzzSharp.Feature[][] BuildFeatureTable()
    {
        // The index packs the four ligature bits above one kern bit, so Standard with kerning
        // lands in entry 1 << 1 | 1.
        var table = new HarfBuzzSharp.Feature[1 << 4 << 1][];   // 2^4 LigatureSets × 2 kern states = 32
        for (int bits = 0; bits < 1 << 4; bits++)
        {
            var sets = (LigatureSets)bits;
            for (int k = 0; k < 2; k++)
                table[bits << 1 | k] = new[]
                {
                    HarfBuzzSharp.Feature.Parse($"liga={Enabled(sets, LigatureSets.Standard)}"),
                    HarfBuzzSharp.Feature.Parse($"clig={Enabled(sets, LigatureSets.Contextual)}"),
                    HarfBuzzSharp.Feature.Parse($"hlig={Enabled(sets, LigatureSets.Historical)}"),
                    HarfBuzzSharp.Feature.Parse($"dlig={Enabled(sets, LigatureSets.Discretional)}"),
                    // calt is general contextual alternates, not the ligature axis — keep it off.
                    HarfBuzzSharp.Feature.Parse("calt=0"),
                    HarfBuzzSharp.Feature.Parse($"kern={(k == 1 ? 1 : 0)}"),
                };
        }
        return table;
    }

    /// <summary>
    /// Masking with 0xF keeps any ligature bits beyond the four in the table from indexing past 32
    /// entries.
    /// </summary>
    private static HarfBuzzSharp.Feature[] FeaturesFor(LigatureSets ligatures, bool applyKerning)
        => s_featureTable[((int)ligatures & 0xF) << 1 | (applyKerning ? 1 : 0)];

    internal static int Enabled(LigatureSets sets, LigatureSets flag) => sets.HasFlag(flag) ? 1 : 0;
}
