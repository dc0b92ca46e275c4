using Lornetec.PDF.Qpdf;
namespace Lornetec.Office.Mip;

/// <summary>
/// Classifies a file BEFORE the MIP engine is ever asked to open it. Engine opens run the full Microsoft AIP
/// service stack, so opening a file that is not RMS-protected has a real cost on every request.
///
/// &quot;Encrypted CFB&quot; is NOT evidence of MIP. Legacy 97-2003 .doc/.xls/.ppt files and ECMA-376
/// password-encrypted OOXML are also CFB containers. Only the DRM data-space transforms mark an RMS-protected
/// container. The StrongEncryption transforms mark a password-encrypted one.
///
/// PDF: a wrapper PDF whose embedded file carries an /EP dictionary with /Subtype /MicrosoftIRMServices is
/// RMS-protected. A PDF encrypted under a security handler that qpdf does not support is scanned for the raw
/// MicrosoftIRMServices ASCII marker.
/// </summary>
public static class MipSniffer
{
    /// <summary>Read step / overlap size for the streaming PDF scan. Visible to tests so the reader's boundary tests can
    /// straddle it with a few hand-sized bytes instead of building a real 256 MiB PDF.</summary>
    internal const int ScanChunkBytes = 1024 * 1024; // 1 MiB — streaming PDF scan chunk

    /// <summary>
    /// Matched case-sensitively as raw bytes, so only the exact ASCII spelling is found, both in
    /// the oversize scan and after qpdf reports an unsupported security handler.
    /// </summary>
    private static readonly byte[] PdfIrmMarker = "MicrosoftIRMServices"u8.ToArray();
    /// <summary>
    /// Despite the name this holds the %PDF signature; it is searched anywhere in the first KiB,
    /// not only at offset 0.
    /// </summary>
    private static readonly byte[] CompoundFileHeader = "%PDF"u8.ToArray();
    /// <summary>
    /// The zip local-file header must sit at offset 0. OOXML packages start this way, so an
    /// unencrypted .docx, .xlsx or .pptx is Plain.
    /// </summary>
    private static readonly byte[] ZipHeader = [0x50, 0x4B, 0x03, 0x04];

    /// <summary>Data-space and transform entries that mark an RMS/IRM-protected CFB container.</summary>
    private static readonly string[] MipEncryptedEntryNames =
    [
        "DRMEncryptedDataSpace",
        "DRMEncryptedTransform",
        "DRMTransform",
        "DRMViewerDataSpace",
    ];

    /// <summary>Transform entries of an Office 2007+ ECMA-376 password-encrypted OOXML document.</summary>
    private static readonly string[] PasswordEncryptedEntryNames =
    [
        "StrongEncryptionDataSpace",
        "StrongEncryptionTransform",
    ];

    public static MipSniffResult Classify(string path)
    {
        // Rejects null, empty and whitespace paths before any file is touched.
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        using FileStream file = File.OpenRead(path);
        // The stream is disposed by the using declaration once classification returns, including
        // when it throws.
        return Classify(file);
    }

    public static MipSniffResult Classify(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);

        // One small read covers every magic: the CFB header, the 4-byte zip local-file header and a %PDF
        // header anywhere in the first KiB.
        if (!stream.CanSeek) throw new ArgumentException("MipSniffer needs a seekable stream.", nameof(stream));

        // Rewinds so a stream already read by the caller is classified from its first byte.
        stream.Position = 0;
        byte[] head = new byte[1024];
        // Short files are fine: ReadAtLeast does not throw at end of stream, so headBytes can be
        // anything from 0 to 1024.
        int headBytes = ReadAtLeast(stream, head, head.Length);
        Span<byte> headSpan = head.AsSpan(0, headBytes);

        // A zero-length file has no signature to test, so it gets an early Unknown.
        if (headBytes == 0) {
            return new(MipFileClass.Unknown, "empty file");
        }
        // The CFB check runs before the %PDF search, so a compound file that happens to contain
        // "%PDF" in its first KiB is still read as CFB.
        if (CompoundFileDirectory.HasMagic(headSpan)) {
            return ClassifyCfb(stream);
        }
        if (headSpan.StartsWith(ZipHeader)) {
            return new(MipFileClass.Plain, "PK\\x03\\x04 (zip / OOXML package)");
        }
        if (headSpan.IndexOf(CompoundFileHeader) >= 0) {
            return ClassifyPdf(stream);
        }

        return new(MipFileClass.Unknown, "no CFB, %PDF or PK signature");
    }

    private static MipSniffResult ClassifyCfb(Stream stream)
    {
        // A null result means the directory could not be parsed; this is kept apart from an empty
        // set of names.
        HashSet<string>? entries = CompoundFileDirectory.TryReadEntryNames(stream);
        if (entries == null) {
            return new(MipFileClass.Unknown, "CFB signature with an unreadable directory");
        }

        // The leading U+0006 control character is part of the stored entry name, so the lookup
        // must include it.
        bool hasDataSpaces = entries.Contains("\u0006DataSpaces");
        bool hasEncryptedPackage = entries.Contains("EncryptedPackage");
        if (!hasDataSpaces && !hasEncryptedPackage) {
            // No encryption container: a legacy binary .doc/.xls/.ppt or another plain compound file.
            return new(MipFileClass.Plain, "CFB without a DataSpaces container (legacy binary document)");
        }

        // DRM names are checked before StrongEncryption names, so a container carrying both is
        // classed as RmsProtected.
        string[] mdm = MipEncryptedEntryNames.Where(entries.Contains).ToArray();
        if (mdm.Length > 0) {
            return new(MipFileClass.RmsProtected, DescribeEntries(mdm));
        }

        string[] passwordedDocument = PasswordEncryptedEntryNames.Where(entries.Contains).ToArray();
        if (passwordedDocument.Length > 0) {
            return new(MipFileClass.PasswordEncrypted, DescribeEntries(passwordedDocument));
        }

        // An encryption container with neither transform family gets no verdict rather than a
        // guess.
        return new(MipFileClass.Unknown, "CFB encrypted container with an unrecognised transform");
    }

    /// <summary>Describes the CFB directory entries that decided the classification.</summary>
    internal static string DescribeEntries(string[] entries) =>
        "CFB directory entries: " + string.Join(", ", entries);

    private static MipSniffResult ClassifyPdf(Stream stream)
    {
        // Files over the inspection limit are not loaded; they are only scanned chunk by chunk for the marker.
        if (stream.Length > 256 * 1024 * 1024) {
            // Above 256 MiB (268435456 bytes) the file is never handed to qpdf; only the raw
            // marker scan decides, and without the marker the verdict is Unknown, never Plain.
            return ContainsBytes(stream, PdfIrmMarker)
                ? new(
                    MipFileClass.RmsProtected,
                    $"PDF over the inspection limit that names the MicrosoftIRMServices handler")
                : new(MipFileClass.Unknown, $"PDF of {stream.Length} bytes is over the 268435456-byte inspection limit");
        }

        // ContainsBytes may have moved the stream, and Classify left it after the header read, so
        // qpdf must start at 0.
        stream.Position = 0;
        try {
            using QPdfDoc doc = QPdfDoc.Load(stream);
            // Any single embedded file with an IRM /EP dictionary is enough to mark the whole
            // wrapper as protected.
            if (doc.EnumerateEmbeddedFileSpecs().Any(entry => HasIrmEncryptedPayload(entry.Item2))) {
                return new(
                    MipFileClass.RmsProtected,
                    "PDF wrapper document: embedded file with /EP /Subtype /MicrosoftIRMServices");
            }

            // Both outcomes are Plain; the /Encrypt check only changes the reason text.
            return doc.Trailer.HasKey("/Encrypt")
                ? new(MipFileClass.Plain, "PDF /Encrypt that opens without a password")
                : new(MipFileClass.Plain, "PDF with no /Encrypt and no IRM encrypted payload");
        } catch (QPdfPasswordException) {
            // A password-protected PDF.
            return new(MipFileClass.PasswordEncrypted, "PDF /Encrypt that needs a password");
        } catch (QPdfUnsupportedException reason) {
            // Native IRM PDFs are encrypted under the MicrosoftIRMServices security handler, which qpdf
            // does not support.
            return ContainsBytes(stream, PdfIrmMarker)
                ? new(
                    MipFileClass.RmsProtected,
                    "PDF encrypted under the MicrosoftIRMServices security handler")
                : new(MipFileClass.Unknown, "PDF under a security handler qpdf does not support: " + reason.Message);
        } catch (Exception reason) when (reason is QPdfException or InvalidOperationException
            or InvalidCastException) {
            // Unparseable PDF: no verdict.
            return new(MipFileClass.Unknown, "PDF qpdf could not open: " + reason.Message);
        }
    }

    // An embedded file spec whose /EP dictionary has /Subtype /MicrosoftIRMServices carries an IRM-encrypted payload.
    private static bool HasIrmEncryptedPayload(QPdfDict fileSpec)
    {
        // qpdf name values keep the leading slash, so the comparison includes it.
        const string MicrosoftIRMServices = "/MicrosoftIRMServices";

        return fileSpec.TryGetValue("/EP", out var epObj)
               && epObj is QPdfDict epDictionary
               && epDictionary.TryGetValue("/Subtype", out var subtypeObj)
               && subtypeObj is QPdfName subtypeName
               && subtypeName.Value == MicrosoftIRMServices;
    }

    /// <summary>
    /// The streaming ASCII scan: 1 MiB reads, each overlapping the previous chunk by pattern.Length - 1 bytes,
    /// so a match is found wherever it lies without ever holding the file in memory. One buffer is reused for
    /// every chunk.
    /// </summary>
    internal static bool ContainsBytes(
        Stream stream,
        ReadOnlySpan<byte> pattern)
    {
        // For the 20-byte marker the overlap is 19, so each buffer holds 1 MiB plus 19 bytes.
        int overlap = pattern.Length - 1;
        byte[] chunk = new byte[ScanChunkBytes + overlap];
        stream.Position = 0;

        int carried = 0;
        while (true) {
            // New data is read after the carried bytes, filling the buffer up to its full length
            // on each pass.
            int read = ReadAtLeast(stream, chunk, chunk.Length - carried, carried);

            // Only a read of zero bytes ends the scan; a short read still checks whatever it got.
            if (read == 0) return false;

            Span<byte> span = chunk.AsSpan(0, carried + read);

            // The carried bytes are searched again together with the new data, so a match split
            // across two reads is still found.
            if (span.IndexOf(pattern) >= 0) return true;

            // Carry the last `overlap` bytes forward so a match straddling the chunk boundary is still found.
            int carry = Math.Min(overlap, span.Length);
            // The tail is copied to the front of the same buffer, so no second buffer is needed.
            span.Slice(span.Length - carry).CopyTo(chunk);
            carried = carry;
        }
    }

    private static int ReadAtLeast(Stream stream, byte[] buffer, int count, int offset = 0) =>
        stream.ReadAtLeast(buffer.AsSpan(offset, count), count, throwOnEndOfStream: false);
}
