using SkiaSharp;

namespace Lornetec.Docx.Rendering.Fonts;

/// <summary>
/// One render session's in-process font subsetter: while a session is active,
/// the glyphs each drawn face asks for are collected, and <see cref="Build"/>
/// repacks each face into an in-memory font that is drawn in its place.
///
/// The repacked face is only used when it measures every requested glyph
/// with the same advance as the source and, for text, maps <b>exactly</b> the
/// same glyph ids. A face that fails either check keeps the original:
/// correctness outranking size.
/// </summary>
internal sealed class FontSubsetSession : IDisposable
{
    // Default on; DOCX_PDF_FONT_SUBSET=0, off or false disables subsetting.
    private static bool enabled =
        Environment.GetEnvironmentVariable("DOCX_PDF_FONT_SUBSET") is not { } env ||
        (!env.Equals("0", StringComparison.Ordinal) &&
        !env.Equals("off", StringComparison.OrdinalIgnoreCase) &&
        !env.Equals("false", StringComparison.OrdinalIgnoreCase));
    public static bool Enabled { get => enabled; set => enabled = value; }

    // Faces whose repack kept the original (failed measurement gate), by family name.
    public IReadOnlyList<string> DeclinedFamilies => faces.Values
        .Where(usage => usage.Subset is null && usage.Glyphs.Count > 0)
        .Select(usage => usage.Typeface.FamilyName)
        .ToArray();

    /// <summary>
    /// Faces are keyed by native handle, so two managed wrappers of one native face share a single
    /// usage.
    /// </summary>
    private readonly Dictionary<nint, FaceUsage> faces = [];
    private bool built;

    public bool IsCollecting => true;

    /// <summary>Resolves a drawn typeface: the repacked face when the session is active and a
    /// measured-identical repack exists, else the original.</summary>
    public SKTypeface Resolve(SKTypeface original, ReadOnlySpan<ushort> glyphs)
    {
        if (!enabled)
            return original;
        var usage = Usage(original);
        foreach (var glyph in glyphs)
            if (glyph != 0)
                usage.Glyphs.Add(glyph);
        return usage.Subset ?? original;
    }

    public SKTypeface ResolveText(SKTypeface original, string text)
    {
        if (!enabled)
            return original;
        var usage = Usage(original);

        // The expected ids are taken from the original face, so they are recorded even before any
        // repack exists.
        var expected = usage.GlyphsFor(text);
        foreach (var glyph in expected)
            if (glyph != 0)
                usage.Glyphs.Add(glyph);
        if (usage.Subset is null)
            return original;
        // For text, the repack is used only when it maps this exact string to the same ids.
        // Otherwise this call falls back to the original.
        return usage.SubsetMapsSameGlyphs(text, expected) ? usage.Subset : original;
    }

    public IReadOnlyList<SubsetFaceReport> Report => faces.Values
        .Where(usage => usage.Glyphs.Count > 0)
        .Select(usage => new SubsetFaceReport(
                usage.Typeface.FamilyName == "" ? "?" : usage.Typeface.FamilyName,
                SKFontStyle.Normal.Slant == usage.Typeface.FontStyle.Slant ? "" : "i",
                usage.Glyphs.Count,
                usage.OriginalBytes > 0 ? usage.OriginalBytes : null,
                usage.SubsetBytes > 0 ? usage.SubsetBytes : null,
                usage.Subset is not null))
        .OrderBy(report => report.Family)
        .ToArray();

    /// <summary>Packs every measurable face. Call once per render, after the
    /// frames and metafiles are built and before the stacks are drawn.</summary>
    public void Build()
    {
        // Runs at most once. Glyphs collected after the build are not in the repack, but are still
        // checked per string by ResolveText.
        if (built || !enabled)
            return;
        built = true;
        foreach (var usage in faces.Values)
        {
            // Faces with no collected glyphs keep no repack.
            if (usage.Glyphs.Count == 0)
                continue;
            usage.Subset = BuildSubset(usage.Typeface, usage);
        }
    }

    public void Dispose()
    {
        foreach (var usage in faces.Values)
            usage.Dispose();
        faces.Clear();
    }

    private FaceUsage Usage(SKTypeface typeface)
    {
        var key = typeface.Handle;
        if (faces.TryGetValue(key, out var found))
            return found;
        var usage = new FaceUsage(typeface);
        faces[key] = usage;
        return usage;
    }

    /// <summary>Repacks one face if every glyph the renders requested kept its
    /// advance; keeps the original otherwise.</summary>
    private static SKTypeface? BuildSubset(SKTypeface typeface, FaceUsage usage)
    {
        using var stream = typeface.OpenStream(out int index);
        if (stream is null)
            return null;
        var source = new byte[stream.Length];
        // The whole stream is read in one call, which assumes Read fills the buffer.
        stream.Read(source, source.Length);
        usage.OriginalBytes = source.Length;
        // The packer may decline and return null, which keeps the original face.
        byte[]? packed = SimpleSubset.Create(source, index, usage.Glyphs);
        if (packed is null)
            return null;
        var subset = SKTypeface.FromData(SKData.CreateCopy(packed));
        if (subset is null)
            return null;
        // Any requested glyph whose advance differs by more than 0.25 units at size 48 rejects the
        // whole repack.
        if (!MeasuresIdentically(typeface, subset, usage.Glyphs))
        {
            subset.Dispose();
            return null;
        }
        usage.SubsetBytes = packed.Length;
        return subset;
    }

    // Compares the advance of every requested glyph in the source and the repacked face.
    private static bool MeasuresIdentically(SKTypeface original, SKTypeface subset, HashSet<ushort> glyphs)
    {
        using var originalFont = new SKFont(original, 48);
        using var subsetFont = new SKFont(subset, 48);
        var ids = new ushort[glyphs.Count];
        glyphs.CopyTo(ids);
        float[] expected = originalFont.GetGlyphWidths(ids);
        float[] actual = subsetFont.GetGlyphWidths(ids);
        for (int i = 0; i < ids.Length; i++)
        {
            if (ids[i] == 0)
                continue;
            if (MathF.Abs(expected[i] - actual[i]) > 0.25f)
                return false;
        }
        return true;
    }

    private sealed class FaceUsage : IDisposable
    {
        private readonly SKTypeface typeface;
        private readonly HashSet<ushort> glyphs;
        private SKTypeface? subset;
        private int originalBytes;
        private int subsetBytes;
        // Probe fonts map text to glyph ids in the original and the repacked face.
        private SKFont? originalProbe;
        private SKFont? subsetProbe;

        public FaceUsage(SKTypeface face)
        {
            typeface = face;
            glyphs = [];
        }

        public SKTypeface Typeface => typeface;

        public HashSet<ushort> Glyphs => glyphs;

        public SKTypeface? Subset
        {
            get => subset;
            set => subset = value;
        }

        public int OriginalBytes
        {
            get => originalBytes;
            set => originalBytes = value;
        }

        public int SubsetBytes
        {
            get => subsetBytes;
            set => subsetBytes = value;
        }

        public ushort[] GlyphsFor(string text)
        {
            // These strings map to no glyphs to check, so they return an empty array and count as
            // matching.
            if (text is "" or "\n" or " ")
                return [];
            originalProbe ??= new SKFont(typeface, 48);
            return originalProbe.GetGlyphs(text);
        }

        // Reports whether the repacked face reproduces the original face's
        // glyph ids for every character of the text.
        public bool SubsetMapsSameGlyphs(string text, ushort[] expected)
        {
            if (text is "" or "\n" or " ")
                return true;
            if (subset is null)
                return false;
            subsetProbe ??= new SKFont(subset, 48);
            var actual = subsetProbe.GetGlyphs(text);
            // The comparison is element by element, so a different length or any changed id
            // rejects the repack for this text.
            return actual.AsSpan().SequenceEqual(expected);
        }

        public void Dispose()
        {
            // The repacked typeface is owned here and disposed. The original typeface is not.
            subset?.Dispose();
            originalProbe?.Dispose();
            subsetProbe?.Dispose();
        }
    }
}

/// <summary>Per-face subsetting result — see <see cref="FontSubsetSession.Report"/>.</summary>
internal sealed record SubsetFaceReport(
    string Family,
    string Slant,
    int Glyphs,
    int? OriginalBytes,
    int? SubsetBytes,
    bool SubsetUsed);
