namespace Lornetec.Opc;

/// <summary>
/// Bounds applied while reading package structure and metadata.
/// </summary>
public sealed record OpcReadLimits
{
    /// <summary>
    /// Creates read bounds.
    /// </summary>
    /// <param name="maxPackageBytes">
    /// Maximum physical package size in bytes. Ordinary values may not exceed
    /// <c>int.MaxValue</c>.
    /// </param>
    /// <param name="maxEntries">
    /// Maximum number of physical ZIP entries.
    /// </param>
    /// <param name="maxEntryUncompressedBytes">
    /// Maximum declared or observed uncompressed size of a single entry.
    /// </param>
    /// <param name="maxTraversalUncompressedBytes">
    /// Maximum declared or observed uncompressed size of one metadata traversal.
    /// </param>
    /// <param name="maxCompressionRatio">
    /// Maximum uncompressed/compressed ratio, checked only for improbably high
    /// ratios.
    /// </param>
    /// <param name="maxCachedContentBytes">
    /// Maximum size of decoded content retained by the package parser.
    /// </param>
    public OpcReadLimits(
        long maxPackageBytes,
        int maxEntries,
        long maxEntryUncompressedBytes,
        long maxTraversalUncompressedBytes,
        double maxCompressionRatio,
        long maxCachedContentBytes = 64L * 1024 * 1024)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(maxPackageBytes);
        // The upper bound keeps the package size within what an int-indexed buffer or stream
        // length can hold, so a caller can widen the type without overflow only if this check
        // stays.
        ArgumentOutOfRangeException.ThrowIfGreaterThan(
            maxPackageBytes, int.MaxValue);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(maxEntries);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(
            maxEntryUncompressedBytes);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(
            maxTraversalUncompressedBytes);
        // NaN and infinity are rejected explicitly because the ordinary range helpers let NaN
        // through every comparison.
        if (!double.IsFinite(maxCompressionRatio) || maxCompressionRatio <= 0)
            throw new ArgumentOutOfRangeException(nameof(maxCompressionRatio));
        // Zero is allowed here, unlike the other bounds; it means no decoded content is retained
        // rather than an invalid limit.
        ArgumentOutOfRangeException.ThrowIfNegative(maxCachedContentBytes);

        MaxPackageBytes = maxPackageBytes;
        MaxEntries = maxEntries;
        MaxEntryUncompressedBytes = maxEntryUncompressedBytes;
        MaxTraversalUncompressedBytes = maxTraversalUncompressedBytes;
        MaxCompressionRatio = maxCompressionRatio;
        MaxCachedContentBytes = maxCachedContentBytes;
    }

    /// <summary>
    /// Maximum physical package size in bytes.
    /// </summary>
    public long MaxPackageBytes { get; }

    /// <summary>
    /// Maximum number of physical ZIP entries.
    /// </summary>
    public int MaxEntries { get; }

    /// <summary>
    /// Maximum declared or observed uncompressed size of a single entry.
    /// </summary>
    public long MaxEntryUncompressedBytes { get; }

    /// <summary>
    /// Maximum declared or observed uncompressed size of one metadata traversal.
    /// </summary>
    public long MaxTraversalUncompressedBytes { get; }

    /// <summary>
    /// Maximum uncompressed/compressed ratio.
    /// </summary>
    public double MaxCompressionRatio { get; }

    /// <summary>
    /// Maximum size of decoded content retained by the package parser.
    /// </summary>
    public long MaxCachedContentBytes { get; }

    /// <summary>
    /// Default ordinary read bounds.
    /// </summary>
    public static OpcReadLimits Default { get; }
        = new(
            maxPackageBytes: 100L * 1024 * 1024,
            maxEntries: 10_000,
            maxEntryUncompressedBytes: 256L * 1024 * 1024,
            maxTraversalUncompressedBytes: 1024L * 1024 * 1024,
            maxCompressionRatio: 2064,
            maxCachedContentBytes: 64L * 1024 * 1024);
}
