/*
 * Plays back WMF text and bitmap records. Byte strings are decoded through the font's charset into
 * chars plus matching advances and passed to CommitText. Bitmap and blit records are parsed into a
 * DibMeta by ResolveWmfDibRecord. TryApplyWmfDib then does one of four things: emits a plain blit,
 * notes the record and skips it, holds a SRCAND/SRCPAINT in the pendingBlt field so it can be
 * paired with a later record, or flushes pending work and draws the DIB at once. The draw and fit
 * helpers parse the record again from the bytes after its 6-byte WMF header (size and function),
 * so no parsed state is kept between calls.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using Lornetec.Metafile;
using Lornetec.Metafile.Abstractions;
using Lornetec.Metafile.Dib;
using Lornetec.Metafile.Emf;
using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;
using Lornetec.Metafile.Wmf;
using SkiaSharp;
using SCharset = Lornetec.Metafile.Abstractions.MetafileCharset;

namespace Lornetec.Metafile.Playback;

internal sealed unsafe partial class EmfPlayer : IDisposable
{
    /// <summary>
    /// Tolerance used by Near: values at most half a unit apart count as equal, so Near(10.2f,
    /// 10.7f) is true.
    /// </summary>
    private const float EqualityEpsilon = 0.5f;

    /// <summary>
    /// Fills the code page cache shared by every player instance; CodePage reads from it and adds
    /// each encoding once.
    /// </summary>
    static EmfPlayer()
    {
        encodings = new ConcurrentDictionary<int, Encoding>();
    }

    // Decodes a byte-string text record and hands it to the text pipeline together with
    // its per-character advances.
    private void PlayByteText(int x, int y, ushort options, bool haveOpaqueRect, RectL textRect, ReadOnlySpan<byte> bytes, ReadOnlySpan<short> dx)
    {
        GdiFont font = State.Font;
        // With bit 0x0010 set, no encoding is passed to DecodeText, so every byte becomes one
        // char.
        bool fOptions = (options & 0x0010) != 0;
        // A font counts as symbol-encoded by its charset, by its face name, or by the metrics of
        // its resolved face; the metrics lookup runs only when there are bytes.
        bool isSymbol = font.Charset == SCharset.Symbol || SymbolEncoding.IsSymbolByteFace(font.Face)
            || (bytes.Length > 0 && FaceMetrics.Of(ResolveFaceName(font)).IsSymbolEncoded);
        // Bit 0x2000 makes dx hold two values per byte, so each char gets two advance slots.
        bool twoDx = (options & 0x2000) != 0;

        // Multi-byte charsets pair a lead byte with its trail byte; glyph indices and symbol
        // fonts keep one char per byte.
        char[] chars = ArrayPool<char>.Shared.Rent(Math.Max(bytes.Length * 2, 1));
        // Sized for the worst case of two chars per byte and two slots per char: 3 bytes rent 6
        // chars and 12 ints. Math.Max keeps the rent non-zero for empty text.
        int[] advances = ArrayPool<int>.Shared.Rent(Math.Max(bytes.Length * 4, 1));
        try
        {
            int written = DecodeText(bytes, dx, fOptions || isSymbol ? null : CodePage(font.Charset), font.Charset, chars, advances, twoDx);

            // Chars and Dx point into the rented arrays, which go back to the pool in the finally
            // block, so they are valid only while CommitText runs. An empty dx leaves Dx empty.
            PendingText pendingText = new PendingText
            {
                Origin = new SKPoint(x, y),
                TextAlign = options,
                HaveOpaqueRect = haveOpaqueRect,
                TextRect = textRect,
                Length = written,
                ByteIndexed = true,
                Chars = chars.AsSpan(0, written),
                Dx = dx.Length <= 0 ? Span<int>.Empty : advances.AsSpan(0, twoDx ? written * 2 : written),
                Symbol = isSymbol && !fOptions,
                CharExtra = State.CharExtra,
                BreakExtra = State.BreakExtra,
            };
            CommitText(in pendingText, 1u);
        }
        finally
        {
            ArrayPool<char>.Shared.Return(chars);
            ArrayPool<int>.Shared.Return(advances);
        }
    }

    /// <summary>
    /// Decodes a text record's byte string: one char per byte without an encoding, otherwise
    /// per character (a lead byte with its trail byte for multi-byte charsets). The dx advances
    /// of the bytes of one character go to its first decoded char; with <paramref name="pairs"/>
    /// each char takes two advance slots.
    /// </summary>
    internal static int DecodeText(ReadOnlySpan<byte> bytes, ReadOnlySpan<short> dx, Encoding? encoding, SCharset charset, Span<char> chars, Span<int> advances, bool pairs = false)
    {
        // Worked example: charset 0x80, bytes 82 A0 41, dx 10 0 5. The lead byte 0x82 pairs with
        // 0xA0, their advances sum to 10 on the first decoded char, and 0x41 then takes 5.
        int n = 0;
        int slots = pairs ? 2 : 1;
        Span<char> decoded = stackalloc char[4];
        int i = 0;
        while (i < bytes.Length)
        {
            // Without an encoding every run is one byte. A lead byte that is the last byte has no
            // trail and is decoded alone.
            int run = encoding != null && i + 1 < bytes.Length && IsMultiByteLead(charset, bytes[i]) ? 2 : 1;
            int eAdvance = 0, eBreak = 0;
            for (int b = 0; b < run; b++)
            {
                // Index of this byte's first dx slot; with pairs, byte 3 reads dx[6] and dx[7].
                int di = (i + b) * slots;
                // Bytes beyond the end of dx contribute a zero advance.
                eAdvance += di < dx.Length ? dx[di] : 0;
                eBreak += pairs && di + 1 < dx.Length ? dx[di + 1] : 0;
            }

            int count = 1;
            if (encoding == null)
                chars[n] = unchecked((char)bytes[i]);
            else
            {
                // Decodes into a 4-char scratch buffer. If no chars come out, the run's advances
                // are dropped; chars must have room for everything written from n on.
                count = encoding.GetChars(bytes.Slice(i, run), decoded);
                decoded[..count].CopyTo(chars[n..]);
            }

            for (int k = 0; k < count; k++)
            {
                // Extra chars decoded from one run get zero advance, so the run's total width
                // stays on its first char.
                advances[n * slots] = k is 0 ? eAdvance : 0;
                if (pairs)
                    advances[n * slots + 1] = k is 0 ? eBreak : 0;
                ++n;
            }

            i += run;
        }

        return n;
    }

    /// <summary>
    /// Charset 0x80 uses lead ranges 0x81-0x9F and 0xE0-0xFC; charsets 0x81, 0x82, 0x86 and 0x88
    /// use 0x81-0xFE. Every other charset is single-byte, so its runs stay one byte long.
    /// </summary>
    private static bool IsMultiByteLead(SCharset charset, byte b) => (byte)charset switch
    {
        0x80 => b is >= 0x81 and <= 0x9f or >= 0xe0 and <= 0xfc,
        0x81 or 0x82 or 0x86 or 0x88 => b is >= 0x81 and <= 0xfe,
        _ => false,
    };

    /// <summary>
    /// The code page of a font charset; unrecognised charsets decode Windows-1252.
    /// </summary>
    internal static Encoding CodePage(SCharset charset) => encodings.GetOrAdd(
        (byte)charset switch
        {
            0x80 => 932, 0x81 => 949, 0x82 => 1361, 0x86 => 936, 0x88 => 950,
            0xA1 => 1253, 0xA2 => 1254, 0xA3 => 1258, 0xB1 => 1255, 0xB2 => 1256,
            0xBA => 1257, 0xCC => 1251, 0xDE => 874, 0xEE => 1250, 0x4D => 10000, 0xFF => 437,
            _ => 1252,
        },
        static codePage => Encoding.GetEncoding(codePage));

    /// <summary>
    /// Parses the parameter block that follows the 6-byte record header into a DibMeta, in three
    /// layouts: SetDibToDev, StretchDib, and the remaining blit records.
    /// </summary>
    private DibMeta ResolveWmfDibRecord(WmfRecordType function, ReadOnlySpan<byte> parameters,
        int recordLength)
    {
        DibMeta meta;
        if (function is WmfRecordType.SetDibToDev)
        {
            // SetDibToDev layout: color usage at 0, scan count 2, start scan 4, source y/x 6/8,
            // height/width 10/12, destination y/x 14/16, packed DIB from 18. Source and
            // destination share one size, so nothing is stretched, and the raster op is fixed at
            // 0x00CC0020.
            ushort scanCount = Le.U16(parameters, 2);
            meta = new DibMeta
            {
                Rop = 0x00CC0020u,
                ScanCount = scanCount,
                StartScan = Le.U16(parameters, 4),
                SourceY = Le.I16(parameters, 6),
                SourceX = Le.I16(parameters, 8),
                SourceHeight = Le.I16(parameters, 10),
                SourceWidth = Le.I16(parameters, 12),
                DestHeight = Le.I16(parameters, 10),
                DestWidth = Le.I16(parameters, 12),
                DestY = Le.I16(parameters, 14),
                DestX = Le.I16(parameters, 16),
                HasBitmap = true,
                HasDibSource = true,
                IsSetDibToDev = true,
                Dib = DecodeDibInfo(parameters[18..], (DibColorUsage)Le.U16(parameters, 0), scanCount),
            };
        }
        else if (function is WmfRecordType.StretchDib)
        {
            // StretchDib layout: 32-bit raster op at 0, color usage 4, source h/w/y/x from 6,
            // destination h/w/y/x from 14, DIB from 22. Passing -1 validates every scan line.
            meta = new DibMeta
            {
                Rop = Le.U32(parameters, 0),
                SourceHeight = Le.I16(parameters, 6),
                SourceWidth = Le.I16(parameters, 8),
                SourceY = Le.I16(parameters, 10),
                SourceX = Le.I16(parameters, 12),
                DestHeight = Le.I16(parameters, 14),
                DestWidth = Le.I16(parameters, 16),
                DestY = Le.I16(parameters, 18),
                DestX = Le.I16(parameters, 20),
                HasBitmap = true,
                HasDibSource = true,
                Dib = DecodeDibInfo(parameters[22..], (DibColorUsage)Le.U16(parameters, 4), -1),
            };
        }
        else
        {
            bool stretch = function is WmfRecordType.StretchBlt or WmfRecordType.DibStretchBlt;
            bool hasBitmap = WmfDibRecord.HasBitmap((ushort)function, recordLength);
            // Only BitBlt and StretchBlt with a bitmap count as device bitmaps; they carry no DIB
            // to decode.
            bool deviceBitmap = hasBitmap && function is WmfRecordType.BitBlt or WmfRecordType.StretchBlt;

            // Records without a bitmap carry an extra reserved word before the destination.
            int offsetDib = stretch ? (hasBitmap ? 12 : 14) : (hasBitmap ? 8 : 10);

            short sourceHeight, sourceWidth, sourceY, sourceX;
            if (stretch)
            {
                sourceHeight = Le.I16(parameters, 4);
                sourceWidth = Le.I16(parameters, 6);
                sourceY = Le.I16(parameters, 8);
                sourceX = Le.I16(parameters, 10);
            }
            else
            {
                // Non-stretch blits have no source size of their own, so it is copied from the
                // destination size.
                sourceY = Le.I16(parameters, 4);
                sourceX = Le.I16(parameters, 6);
                sourceHeight = Le.I16(parameters, offsetDib);
                sourceWidth = Le.I16(parameters, offsetDib + 2);
            }

            meta = new DibMeta
            {
                Rop = Le.U32(parameters, 0),
                SourceX = sourceX,
                SourceY = sourceY,
                SourceWidth = sourceWidth,
                SourceHeight = sourceHeight,
                DestHeight = Le.I16(parameters, offsetDib),
                DestWidth = Le.I16(parameters, offsetDib + 2),
                DestY = Le.I16(parameters, offsetDib + 4),
                DestX = Le.I16(parameters, offsetDib + 6),
                HasBitmap = hasBitmap,
                IsDeviceBitmap = deviceBitmap,
                Dib = hasBitmap && !deviceBitmap
                    ? DecodeDibInfo(parameters[(offsetDib + 8)..], DibColorUsage.RgbColors, -1) : default,
            };
        }

        return meta;
    }

    /// <summary>
    /// Returns a non-present DIB when packed validation reports an error. Otherwise splits the
    /// block at InfoBytes into header-plus-colors and pixel bits; scanLines limits validation to
    /// that many rows, -1 meaning all.
    /// </summary>
    private EmfDib DecodeDibInfo(ReadOnlySpan<byte> bits, DibColorUsage usage, int scanLines)
    {
        return DibHeader.ValidatePacked(bits, usage, options.Limits, out DibInfo info, scanLines) is not null
            ? default
            : new(bits[..info.InfoBytes], bits[info.InfoBytes..], usage);
    }

    private void TryApplyWmfDib(WmfRecordType function, ReadOnlySpan<byte> parameters, in MetafileRecord record)
    {
        DibMeta meta = ResolveWmfDibRecord(function, parameters, record.Length);
        // Degenerate records are recorded in the result by function name and drawn no further.
        if (meta.IsDegenerate())
        {
            result.Note($"record:{WmfRecordTypes.Name((ushort)function)}");
            return;
        }

        // Bitmapless records and device source copies need only the destination rectangle.
        if (!meta.HasBitmap || IsDeviceSrccopy(meta.Rop))
        {
            EmitWmfBlt(meta.Rop, meta.DestX, meta.DestY, meta.DestWidth, meta.DestHeight);
            return;
        }

        if (!meta.Dib.IsPresent)
        {
            result.Note("dib-undecodable");
            return;
        }

        uint rop = meta.Rop;
        switch (rop)
        {
            case 0x008800C6: // SRCAND
            case 0x00EE0086: // SRCPAINT
                // For SRCAND, first try to merge into the last byte-indexed item; next try to
                // complete a pending pair; otherwise flush any older pending AND and hold this
                // record in pendingBlt with the current logical-to-device matrix. Since pendingBlt
                // holds only one record, it must be flushed before it is replaced.
                if (rop == 0x008800C6 && TryLastByteIndexed()
                    && ReplaceLastDual(meta.Dib, in record, meta.DestX, meta.DestY, meta.DestWidth, meta.DestHeight))
                {
                    return;
                }

                if (TryCompletePendingAnd(rop, meta.DestX, meta.DestY, meta.DestWidth, meta.DestHeight, in record))
                {
                    return;
                }

                FlushPendingAnd();
                pendingBlt = new PendingAnd(recordIndex, rop, meta.DestX, meta.DestY, meta.DestWidth, meta.DestHeight, CurrentLogicalToDevice());
                return;
            default:
                // Pending text and any held AND are flushed first so earlier records paint beneath
                // this DIB.
                FlushPendingDraw();
                FlushPendingAnd();
                EmitWmfDib(in record, BlendModeForRop(rop));
                return;
        }
    }

    private void EmitWmfDib(in MetafileRecord record, SKBlendMode blendMode)
    {
        DibMeta meta = ResolveWmfDibRecord((WmfRecordType)(ushort)record.Type, record.Slice(document.Data.Span).Slice(6), record.Length);
        EmfDib dib = meta.Dib;
        if (!dib.IsPresent)
        {
            return;
        }

        // A SetDibToDev that validates with its scan count and covers only a band is drawn scan
        // line by scan line. For example, start 0 and 40 scans of a 100-row DIB take this path,
        // while start 0 and 100 scans fall through to the whole-image draw.
        if (meta.IsSetDibToDev
            && DibHeader.Validate(dib.Info, dib.Bits.Length, dib.Usage, options.Limits, out DibInfo info, (int)meta.ScanCount) == null
            && (meta.StartScan != 0u || meta.ScanCount < info.Height))
        {
            EmitDibScanLines(dib, record.Offset, in info, meta.StartScan, meta.ScanCount,
                meta.SourceX, meta.SourceY, meta.SourceWidth, meta.SourceHeight,
                meta.DestX, meta.DestY, meta.DestWidth, meta.DestHeight, blendMode);
            return;
        }

        // The whole DIB is decoded opaque and drawn at full alpha with the blend mode chosen for
        // the raster op.
        SKImage? image = DecodeDibImage(dib.Info, dib.Bits, dib.Usage, record.Offset, 0, DibAlphaMode.Opaque);
        if (image is null)
        {
            result.Note("dib-undecodable");
            return;
        }

        (SKRect source, SKSize destination) = FitDibMask(in meta, image);
        DrawDibImage(image, source, destination, meta.DestX, meta.DestY, meta.DestWidth, meta.DestHeight, blendMode, 255);
    }

    /// <summary>
    /// Records without a DIB-derived source use their source rectangle as given and a destination
    /// size from the DIB; SetDibToDev and StretchDib fit their source against the decoded image.
    /// </summary>
    private (SKRect, SKSize) FitDibMask(in DibMeta meta, SKImage image)
    {
        if (!meta.HasDibSource)
        {
            return (SKRect.Create(meta.SourceX, meta.SourceY, meta.SourceWidth, meta.SourceHeight), DibDestinationSize(meta.Dib, image));
        }

        return FitDibSource(meta.Dib, meta.SourceX, meta.SourceY, meta.SourceWidth, meta.SourceHeight, image);
    }

    /// <summary>
    /// Decodes from the caller's record bytes rather than the document data, using the current
    /// palette. Returns null when there is no DIB or ImageLimits gives none.
    /// </summary>
    private SKImage? DecodeWmfDibImage(in MetafileRecord record, ReadOnlySpan<byte> recordSpan)
    {
        DibMeta meta = ResolveWmfDibRecord((WmfRecordType)(ushort)record.Type, record.Slice(recordSpan).Slice(6), record.Length);
        if (!meta.Dib.IsPresent)
        {
            return null;
        }

        MetafileLimits? limits = ImageLimits();
        if (limits is null)
        {
            return null;
        }

        EmfDib dib = meta.Dib;
        return DibDecoder.Decode(dib.Info, dib.Bits, dib.Usage, State.Palette, limits);
    }

    /// <summary>
    /// Parses the record again from the document data so callers holding only the record and image
    /// can get the same fit as EmitWmfDib.
    /// </summary>
    private (SKRect, SKSize) FitWmfDibMask(in MetafileRecord record, SKImage image)
    {
        ushort type = (ushort)record.Type;
        DibMeta meta = ResolveWmfDibRecord((WmfRecordType)type, record.Slice(document.Data.Span).Slice(6), record.Length);
        return FitDibMask(in meta, image);
    }

    internal static bool Near(float x, float y)
    {
        return MathF.Abs(x - y) <= EqualityEpsilon;
    }

    /// <summary>
    /// Compares by reference, so only the very object passed as maskBrush is replaced by the null
    /// brush or pen; an equal but distinct object stays.
    /// </summary>
    private static void CleanNonReferencedBrushes(DcState state, object? maskBrush)
    {
        if (ReferenceEquals(state.Brush, maskBrush))
        {
            state.Brush = GdiBrush.NullBrush;
        }

        if (ReferenceEquals(state.Pen, maskBrush))
        {
            state.Pen = GdiPen.NullPen;
        }
    }

    /// <summary>
    /// Adds the clip before the meta clip, skipping whichever is null.
    /// </summary>
    private static void AddTemporaryClips(DcState state, List<SKPath> temporaryClips)
    {
        SKPath? clip = state.Clip;
        if (clip is not null)
        {
            temporaryClips.Add(clip);
        }

        SKPath? metaClip = state.MetaClip;
        if (metaClip is not null)
        {
            temporaryClips.Add(metaClip);
        }
    }

    /// <summary>
    /// Maps a byte onto 0..1, so 255 gives 1 and 128 gives about 0.502.
    /// </summary>
    internal static float UnitSpan(byte v) => v / 255f;

    /// <summary>
    /// Holds a clip path, brush and order together with a growable list of width-one edges and a
    /// flag recording whether those edges have been painted.
    /// </summary>
    private sealed class MaskFilterFallbackScope(SKPath clipPath, GdiBrush brush, int order)
    {
        private readonly SKPath _clipPath = clipPath;
        private readonly GdiBrush _brush = brush;
        private readonly int _order = order;
        private readonly List<(SKPath Path, GdiBrush Brush, PointL LogicalPoint)> _widthOneEdges = [];
        private bool _edgesPainted;

        public SKPath ClipPath => _clipPath;
        public GdiBrush Brush => _brush;
        public int Order => _order;
        public List<(SKPath Path, GdiBrush Brush, PointL LogicalPoint)> WidthOneEdges => _widthOneEdges;
        public bool EdgesPainted { get => _edgesPainted; set => _edgesPainted = value; }
    }

    private readonly partial struct PendingAnd(int recordIndex, uint rop, int x, int y, int cx, int cy, SKMatrix logical) : IEquatable<PendingAnd>
    {
        /// <summary>
        /// Captures the record index, raster op, destination rectangle and logical-to-device matrix
        /// of a held AND blit, to be matched against a later record.
        /// </summary>
        public int RecordIndex { get; init; } = recordIndex;
        public uint Rop { get; init; } = rop;
        public int X { get; init; } = x;
        public int Y { get; init; } = y;
        public int Cx { get; init; } = cx;
        public int Cy { get; init; } = cy;
        public SKMatrix Logical { get; init; } = logical;

        /// <summary>
        /// Produces text such as "PendingAnd { RecordIndex = 3, Rop = …, Logical = … }", with the
        /// members written by PrintMembers.
        /// </summary>
        public  override string ToString()
        {
            StringBuilder builder = new();

            builder.Append("PendingAnd");
            builder.Append(" { ");

            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }

            builder.Append('}');

            return builder.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            builder.Append("RecordIndex = ");
            builder.Append(RecordIndex.ToString());
            builder.Append(", Rop = ");
            builder.Append(Rop.ToString());
            builder.Append(", X = ");
            builder.Append(X.ToString());
            builder.Append(", Y = ");
            builder.Append(Y.ToString());
            builder.Append(", Cx = ");
            builder.Append(Cx.ToString());
            builder.Append(", Cy = ");
            builder.Append(Cy.ToString());
            builder.Append(", Logical = ");
            builder.Append(Logical.ToString());

            return true;
        }

        public static bool operator !=(PendingAnd left, PendingAnd right) => !(left == right);

        public static bool operator ==(PendingAnd left, PendingAnd right) => left.Equals(right);

        /// <summary>
        /// Combines all seven members in declaration order, each step multiplying by -1521134295
        /// before adding the next member's hash.
        /// </summary>
        public override int GetHashCode() => (((((EqualityComparer<int>.Default.GetHashCode(RecordIndex) * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(Rop)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(X)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(Y)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(Cx)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(Cy)) * -1521134295 + EqualityComparer<SKMatrix>.Default.GetHashCode(Logical);

        public override bool Equals(object? obj) => obj is PendingAnd attribute && Equals(attribute);

        /// <summary>
        /// Equal only when all seven members match, with the matrix compared exactly rather than
        /// within EqualityEpsilon.
        /// </summary>
        public bool Equals(PendingAnd other) => EqualityComparer<int>.Default.Equals(RecordIndex, other.RecordIndex) && EqualityComparer<uint>.Default.Equals(Rop, other.Rop) && EqualityComparer<int>.Default.Equals(X, other.X) && EqualityComparer<int>.Default.Equals(Y, other.Y) && EqualityComparer<int>.Default.Equals(Cx, other.Cx) && EqualityComparer<int>.Default.Equals(Cy, other.Cy) && EqualityComparer<SKMatrix>.Default.Equals(Logical, other.Logical);
    }
}
