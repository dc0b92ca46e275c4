namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Reads a package part into memory under a hard byte budget without trusting its declared length: DOCX parts are
/// zip-compressed, so a stream's <c>Length</c>/<c>Position</c> describe the compressed entry and are both attacker
/// controlled and too small to bound the materialized bytes. The count of bytes actually decompressed is compared
/// against the budget as the stream is pulled, and reading is abandoned the moment it would exceed it. A seekable
/// part whose declared length already exceeds the budget is rejected up front without materializing anything.
/// </summary>
internal static class BoundedPartReader
{
    /// <summary>Read chunk size; allocated once per call and reused across every read.</summary>
    internal const int ChunkBytes = 64 * 1024;

    /// <summary>
    /// Reads the whole part into memory when its decompressed length is within <paramref name="maxBytes"/>, else
    /// returns <c>null</c>. The destination buffer grows only as bytes are actually decompressed (bounded by the
    /// budget), so a decompression bomb that under-declares its size still aborts as soon as the budget is crossed
    /// instead of over-allocating.
    /// </summary>
    public static byte[]? TryReadAll(Stream stream, int maxBytes)
    {
        // This up-front rejection applies only to seekable streams. Non-seekable ones are bounded
        // by the loop below.
        if (stream.CanSeek && stream.Length > maxBytes)
        {
            return null;
        }

        // The initial capacity is clamped to the budget, so a large declared length can never
        // pre-allocate more than maxBytes.
        using var bytes = new MemoryStream(stream.CanSeek ? (int)Math.Min(stream.Length, maxBytes) : 0);
        var buffer = new byte[ChunkBytes];
        long decoded = 0;
        while (true)
        {
            // The request is capped at one byte past the remaining budget. A part of exactly
            // maxBytes still hits end of stream and succeeds, while one byte more pushes decoded
            // over the limit. For example, with maxBytes 10 and decoded 10 the request is 1.
            var request = (int)Math.Min(buffer.Length, maxBytes + 1L - decoded);
            // If request drops to zero or below, decoded has already exceeded the budget. This is
            // only a backstop, since the check after each read returns first.
            if (request <= 0)
            {
                return null;
            }

            var read = stream.Read(buffer, 0, request);
            if (read == 0)
            {
                return bytes.ToArray();
            }

            decoded += read;
            // Bytes from the read that crossed the budget are never written, so the buffer never
            // grows beyond maxBytes.
            if (decoded > maxBytes)
            {
                return null;
            }

            bytes.Write(buffer, 0, read);
        }
    }
}
