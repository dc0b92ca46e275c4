using System.IO.Compression;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Packages the cover and front-matter docx parts into the single .docx the layout
/// engine reads: content types first, the other parts in ordinal order, dates zeroed.
/// </summary>
internal static class DocxPackage
{
    // ZipArchiveEntry would otherwise write the current time.
    private static readonly DateTimeOffset Epoch = new(1980, 1, 1, 0, 0, 0, TimeSpan.Zero);

    /// <summary>Unencrypted, dates zeroed, compressed at the given level.</summary>
    public static void Write(Stream output, IEnumerable<KeyValuePair<string, byte[]>> parts,
        CompressionLevel level)
    {
        // leaveOpen keeps the caller's stream usable; disposing the archive at the end of this
        // method writes the central directory.
        using var zip = new ZipArchive(output, ZipArchiveMode.Create, leaveOpen: true);
        // Content types go first, then the other parts in ordinal order, so the same parts always
        // give the same bytes whatever order they arrive in.
        foreach (var (name, bytes) in parts
            .OrderBy(p => p.Key == "[Content_Types].xml" ? 0 : 1)
            .ThenBy(p => p.Key, StringComparer.Ordinal))
        {
            var entry = zip.CreateEntry(name, level);
            entry.LastWriteTime = Epoch;
            using var o = entry.Open();
            o.Write(bytes);
        }
    }

    public static byte[] Write(IEnumerable<KeyValuePair<string, byte[]>> parts,
        CompressionLevel level)
    {
        using var output = new MemoryStream();
        // The archive is disposed before Write returns, so the buffer already holds the complete
        // zip when ToArray runs.
        Write(output, parts, level);
        return output.ToArray();
    }
}
