/*
 * Builds a small EMF in memory, field by field in little-endian order, and runs it through
 * MetafileDocument parsing, record access, DIB decoding and drawing with SkiaSharp. The builder
 * can leave out the EOF record or add an extra record before it. Tests then corrupt or extend the
 * output to reach the truncated, corrupt and EMF+ paths. Two short inputs check that gzip data and
 * unknown bytes are refused outright.
 */
using System.Buffers.Binary;
using Lornetec.Metafile;
using Lornetec.Metafile.Dib;
using Lornetec.Metafile.Emf;
using Lornetec.Metafile.Model;
using Lornetec.Metafile.Playback;
using SkiaSharp;
using Xunit;

namespace Lornetec.Layout.Tests;

public class MetafileDocumentTests
{
    private const uint EmrHeader = 1, EmrEof = 14, EmrRectangle = 43, EmrStretchDibits = 81;

    /// <summary>Header, RECTANGLE, a STRETCHDIBITS of a 2x1 24-bit DIB (red, blue), and EOF.</summary>
    private static byte[] BuildEmf(bool withEof = true, byte[]? extra = null)
    {
        var records = new List<byte[]>();

        // Each record begins with its type and its byte size; the RECTANGLE is 24 bytes, those 8
        // plus a 16-byte rectangle from 10,10 to 90,40.
        var rect = new byte[24];
        Put(rect, 0, EmrRectangle); Put(rect, 4, 24);
        PutRect(rect, 8, 10, 10, 90, 40);
        records.Add(rect);

        // 128 bytes is the bits offset of 120 plus the 8 padded pixel bytes, so the record size,
        // the info offset and the bits offset all agree.
        var blt = new byte[128];
        Put(blt, 0, EmrStretchDibits); Put(blt, 4, 128);
        PutRect(blt, 8, 0, 0, 2, 1);
        Put(blt, 40, 2); Put(blt, 44, 1);             // cxSrc, cySrc
        Put(blt, 48, 80); Put(blt, 52, 40);           // BITMAPINFO at 80, 40 bytes
        Put(blt, 56, 120); Put(blt, 60, 8);           // bits at 120, one padded row
        Put(blt, 64, 0);                              // DIB_RGB_COLORS
        Put(blt, 68, 0x00CC0020);                     // SRCCOPY
        Put(blt, 72, 2); Put(blt, 76, 1);             // cxDest, cyDest
        // A 40-byte info header for a 2 by 1 image fills offsets 80 to 119, so the bits start at
        // 120.
        Put(blt, 80, 40); Put(blt, 84, 2); Put(blt, 88, 1);
        BinaryPrimitives.WriteUInt16LittleEndian(blt.AsSpan(92), 1);   // planes
        BinaryPrimitives.WriteUInt16LittleEndian(blt.AsSpan(94), 24);  // bit count
        // Two pixels at 3 bytes each make 6 bytes, which padded to a multiple of 4 gives 8.
        Put(blt, 100, 8);                             // image size
        byte[] pixels = [0x00, 0x00, 0xFF, 0xFF, 0x00, 0x00];          // BGR red, BGR blue
        pixels.CopyTo(blt, 120);
        records.Add(blt);

        if (extra != null) records.Add(extra);

        if (withEof)
        {
            var eof = new byte[20];
            Put(eof, 0, EmrEof); Put(eof, 4, 20); Put(eof, 12, 16); Put(eof, 16, 20);
            records.Add(eof);
        }

        // With the defaults the total is 88 + 24 + 128 + 20 = 260 bytes, and the header's record
        // count is 3 + 1 = 4 because it counts itself.
        int total = 88 + records.Sum(r => r.Length);
        var header = new byte[88];
        Put(header, 0, EmrHeader); Put(header, 4, 88);
        PutRect(header, 8, 0, 0, 100, 50);
        PutRect(header, 24, 0, 0, 2000, 1000);
        Put(header, 40, 0x464D4520);                   // " EMF"
        Put(header, 44, 0x10000);
        Put(header, 48, (uint)total);
        Put(header, 52, (uint)(records.Count + 1));
        BinaryPrimitives.WriteUInt16LittleEndian(header.AsSpan(56), 1);
        Put(header, 72, 1000); Put(header, 76, 500);   // device pixels
        Put(header, 80, 200); Put(header, 84, 100);    // device millimeters

        return [.. header, .. records.SelectMany(r => r)];
    }

    private static void Put(byte[] b, int at, uint v) => BinaryPrimitives.WriteUInt32LittleEndian(b.AsSpan(at), v);

    private static void PutRect(byte[] b, int at, int l, int t, int r, int bottom)
    {
        Put(b, at, (uint)l); Put(b, at + 4, (uint)t); Put(b, at + 8, (uint)r); Put(b, at + 12, (uint)bottom);
    }

    [Fact]
    public void ParsedEmfDibDrawsItsPixelsOntoACanvas()
    {
        Assert.True(MetafileDocument.TryParse(BuildEmf(), null, out var doc, out var error));
        Assert.Null(error);
        Assert.Equal(MetafileKind.Emf, doc.Kind);
        Assert.True(doc.Report.IsComplete);
        Assert.Equal(0, doc.Report.IssueCount);
        // Header, RECTANGLE, STRETCHDIBITS and EOF make the four records, so index 2 below is the
        // STRETCHDIBITS.
        Assert.Equal(4, doc.Records.Length);
        Assert.Equal(2, doc.GdiDrawingRecords);
        Assert.Equal(1000, doc.EmfFileHeader!.Value.Device.Cx);

        var record = doc.Records[2];
        Assert.Equal(EmrStretchDibits, record.Type);
        var bytes = record.Slice(doc.Data.Span);
        Assert.Null(EmfDibitsRecord.Validate(bytes, true, MetafileLimits.Default));
        var blt = new EmfDibitsRecord(bytes, true);
        Assert.Equal(2, blt.CxDest);

        var source = blt.Source;
        using var image = DibDecoder.Decode(source.Info, source.Bits, source.Usage, GdiPalette.Default, MetafileLimits.Default);
        Assert.NotNull(image);

        using var bitmap = new SKBitmap(new SKImageInfo(2, 1, SKColorType.Bgra8888, SKAlphaType.Premul));
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.White);
            // The 2 by 1 image is drawn 1:1 onto a white canvas, so pixel 0 should read red and
            // pixel 1 blue, as the BGR bytes were written.
            canvas.DrawImage(image, new SKRect(0, 0, 2, 1));
        }

        Assert.Equal(new SKColor(255, 0, 0), bitmap.GetPixel(0, 0));
        Assert.Equal(new SKColor(0, 0, 255), bitmap.GetPixel(1, 0));
    }

    [Fact]
    public void EmfPlusStrokeFillPathWithNoPayloadIsNotMalformed()
    {
        // EMR_COMMENT holding "EMF+", an EMF+ header and a StrokeFillPath, whose data size is 0.
        var comment = new byte[56];
        // This 56-byte record is placed by the builder between STRETCHDIBITS and EOF.
        Put(comment, 0, 70); Put(comment, 4, 56); Put(comment, 8, 44);
        Put(comment, 12, 0x2B464D45);
        BinaryPrimitives.WriteUInt16LittleEndian(comment.AsSpan(16), 0x4001);
        BinaryPrimitives.WriteUInt16LittleEndian(comment.AsSpan(18), 1);
        Put(comment, 20, 28); Put(comment, 24, 16);
        Put(comment, 28, 0xDBC01002); Put(comment, 36, 96); Put(comment, 40, 96);
        BinaryPrimitives.WriteUInt16LittleEndian(comment.AsSpan(44), 0x4037);
        Put(comment, 48, 12); Put(comment, 52, 0);

        Assert.True(MetafileDocument.TryParse(BuildEmf(extra: comment), null, out var doc, out _));
        Assert.True(doc.Report.IsComplete);
        Assert.Equal(MetafileKind.EmfPlusDual, doc.Kind);
        Assert.Equal(0, doc.Report.MalformedRecords);
    }

    [Fact]
    public void MissingEofIsReportedAsTruncated()
    {
        Assert.True(MetafileDocument.TryParse(BuildEmf(withEof: false), null, out var doc, out _));
        Assert.Equal(ParseOutcome.Truncated, doc.Report.Outcome);
        Assert.Equal("no-eof-record", doc.Report.StopReason);
        // Without EOF only the header, RECTANGLE and STRETCHDIBITS remain, and parsing still
        // succeeds but is reported as truncated.
        Assert.Equal(3, doc.Records.Length);
    }

    [Fact]
    public void RecordSizeBelowHeaderStopsTheWalkAsCorrupt()
    {
        var data = BuildEmf();
        // Offset 88 is the first record after the header and +4 is its size field; 4 bytes cannot
        // even hold the type and size fields, so the walk stops there.
        Put(data, 88 + 4, 4);   // the RECTANGLE claims 4 bytes
        Assert.True(MetafileDocument.TryParse(data, null, out var doc, out _));
        Assert.Equal(ParseOutcome.Corrupt, doc.Report.Outcome);
        Assert.Equal("record-size-below-header", doc.Report.StopReason);
    }

    [Fact]
    public void GzipAndUnknownInputAreRejected()
    {
        // The bytes 0x1F 0x8B are the gzip signature, so such data is refused with the gzip error
        // without being parsed, and the three unknown bytes get the unknown-format error.
        Assert.False(MetafileDocument.TryParse(new byte[] { 0x1F, 0x8B, 0, 0 }, null, out _, out var gzip));
        Assert.Equal(MetafileDocument.GzipCompressed, gzip);
        Assert.False(MetafileDocument.TryParse(new byte[] { 1, 2, 3 }, null, out _, out var unknown));
        Assert.Equal(MetafileDocument.UnknownFormat, unknown);
    }
}
