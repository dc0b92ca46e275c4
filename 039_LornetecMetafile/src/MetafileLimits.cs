namespace Lornetec.Metafile;

/// <summary>
/// Resource bounds applied while decoding an untrusted metafile.
/// </summary>
internal sealed record MetafileLimits
{
    /// <summary>Maximum allowed length of the input data, in bytes.</summary>
    public int MaxInputBytes { get; init; } = 256 * 1024 * 1024;

    /// <summary>Maximum number of records read from one metafile section.</summary>
    public int MaxRecords { get; init; } = 4_000_000;

    /// <summary>Maximum total points across all polylines and polygons decoded to centipoints.</summary>
    public int MaxPolyPoints { get; init; } = 4_000_000;

    /// <summary>Maximum number of individual polylines/polygons in one metafile.</summary>
    public int MaxPolyCount { get; init; } = 1_000_000;

    /// <summary>Maximum number of live object-table handles.</summary>
    public int MaxObjectHandles { get; init; } = 65_535;

    /// <summary>Maximum nesting depth of saved graphics states.</summary>
    public int MaxSaveDepth { get; init; } = 1_024;

    /// <summary>Maximum total points across all geometric-region outlines decoded from one file.</summary>
    public int MaxClipPoints { get; init; } = 262_144;

    /// <summary>Maximum cumulative normalization work across all geometric-region outlines in one file.</summary>
    public long MaxClipWork { get; init; } = 1_048_576;

    /// <summary>Maximum nesting depth honoured for metafile-in-object embeddings.</summary>
    public int MaxNestingDepth { get; init; } = 2;

    /// <summary>Maximum number of characters accepted in one font/text record.</summary>
    public int MaxTextChars { get; init; } = 1_048_576;

    /// <summary>Maximum rectangles expanded from a combined region definition.</summary>
    public int MaxRegionRects { get; init; } = 1_048_576;

    /// <summary>Maximum pixels allowed in one embedded bitmap/DIB image body.</summary>
    public long MaxDibPixels { get; init; } = 1024L * 1024L * 1024L;

    /// <summary>Maximum edge length, in pixels, of one embedded bitmap/DIB image body.</summary>
    public int MaxDibDimension { get; init; } = 262_144;

    /// <summary>Total pixel headroom, above the drawing-bounds envelope, across one decode.</summary>
    public long DecodePixelBudget { get; init; } = 16L * 1024L * 1024L;

    /// <summary>Aggregate pixel headroom across every decode the owning parser serves.</summary>
    public long AggregateDecodePixelBudget { get; init; } = 32L * 1024L * 1024L;

    /// <summary>Maximum continued-object payload reassembled from an EMF+ file.</summary>
    public int MaxContinuedObjectBytes { get; init; } = 128 * 1024 * 1024;

    /// <summary>Maximum number of issue diagnostics retained per decode.</summary>
    public int MaxRetainedIssues { get; init; } = 64;

    /// <summary>Shared default limits instance.</summary>
    public static MetafileLimits Default { get; } = new();
}
