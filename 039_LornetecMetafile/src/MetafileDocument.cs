using System.Buffers;
using Lornetec.Metafile.Emf;
using Lornetec.Metafile.EmfPlus;
using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;
using Lornetec.Metafile.Wmf;

namespace Lornetec.Metafile;

/// <summary>
/// A parsed EMF, placeable WMF, or WMF file: the top-level entry point, operating over a
/// <see cref="ReadOnlyMemory{T}"/> of contents.
/// </summary>
internal sealed class MetafileDocument
{
    /// <summary>Reject reason: the input exceeds <see cref="MetafileLimits.MaxInputBytes"/>.</summary>
    public const string InputTooLarge = "input-too-large";

    /// <summary>Reject reason: the magic does not identify any metafile or compressed container we understand.</summary>
    public const string UnknownFormat = "unknown-format";

    /// <summary>Reject reason: the input is a gzip container (<c>.emz</c>/<c>.wmz</c>), which is not decompressed here.</summary>
    public const string GzipCompressed = "gzip-compressed";

    /// <summary>
    /// Reject reason: the container nesting depth bound (<see cref="MetafileLimits.MaxNestingDepth"/>) would be exceeded.
    /// </summary>
    public const string NestingTooDeep = "nesting-too-deep";

    private readonly MetafileRecord[] records;
    private readonly int recordCount;
    private readonly ReadOnlyMemory<byte> data;

    private MetafileDocument(ReadOnlyMemory<byte> data, MetafileKind kind, MetafileRecord[] records,
        int count, MetafileParseReport report)
    {
        this.data = data;
        this.Kind = kind;
        this.records = records;
        this.recordCount = count;
        this.Report = report;
    }

    /// <summary>The input bytes this document was parsed from (a view; not copied).</summary>
    public ReadOnlyMemory<byte> Data => this.data;

    /// <summary>The detected file kind.</summary>
    public MetafileKind Kind { get; private set; }

    /// <summary>The parse outcome, counts, and bounded issue list.</summary>
    public MetafileParseReport Report { get; }

    /// <summary>The walked records, in file order. Valid while this document is alive.</summary>
    public ReadOnlySpan<MetafileRecord> Records => this.records.AsSpan(0, this.recordCount);

    /// <summary>The EMF header, or <see langword="null"/> for non-EMF kinds.</summary>
    public EmfHeader? EmfFileHeader { get; private set; }

    /// <summary>The Aldus placeable header, or <see langword="null"/> when absent.</summary>
    public WmfPlaceableHeader? Placeable { get; private set; }

    /// <summary>The WMF Type-16 header, or <see langword="null"/> for non-WMF kinds.</summary>
    public WmfMetaHeader? WmfHeader { get; private set; }

    /// <summary>Whether this is an EMF family file (<see cref="MetafileKind.Emf"/> or an EMF+ kind).</summary>
    public bool IsEmf =>
        this.Kind is MetafileKind.Emf or MetafileKind.EmfPlusDual or MetafileKind.EmfPlusOnly;

    /// <summary>Whether this is a WMF family file, placeable or bare.</summary>
    public bool IsWmf => this.Kind is MetafileKind.Wmf or MetafileKind.WmfPlaceable;

    /// <summary>Count of GDI drawing records (EMF: EMR_HEADER and bookkeeping excluded).</summary>
    public int GdiDrawingRecords { get; private set; }

    /// <summary>Count of EMF+ records walked (root and embedded in comments).</summary>
    public int EmfPlusRecords { get; private set; }

    /// <summary>Continued EMF+ objects seen by the walk, complete or not (reassemble with
    /// <see cref="AssembleContinuedObject"/>).</summary>
    public IReadOnlyList<EmfPlusContinuedObject> ContinuedObjects { get; private set; } = [];

    /// <summary>Count of WMF escapes carrying an embedded EMF chunk (assemble with
    /// <see cref="AssembleEmbeddedEmf"/>).</summary>
    public int EmbeddedEmfChunks { get; private set; }

    /// <summary>
    /// The nesting depth this document is being parsed at: <c>0</c> for a top-level file, else the depth the caller
    /// passed to <see cref="TryParse(ReadOnlyMemory{byte}, MetafileLimits, int, out MetafileDocument, out string)"/>
    /// (e.g., a decompressed EMZ/WMZ payload's depth).
    /// </summary>
    public int NestingDepth { get; private set; }

    /// <summary>
    /// Parse one metafile image already held as a <see cref="ReadOnlyMemory{T}"/> (an artifact's
    /// <c>Payload</c> slice; never re-buffered or copied afterward).
    /// </summary>
    /// <param name="data">EMF bytes, a placeable WMF, or a bare WMF.</param>
    /// <param name="limits">Safety bounds; <see langword="null"/> means <see cref="MetafileLimits.Default"/>.</param>
    /// <param name="document">On success, the parsed document.</param>
    /// <param name="error">When not parseable: the reject reason token, for example <c>gzip-compressed</c> or the
    /// header's own reason. <see langword="null"/> when parseable.</param>
    /// <returns><see langword="true"/> when a document was produced (including one whose report records an
    /// internal error); otherwise <see langword="false"/> with <paramref name="error"/> set.</returns>
    public static bool TryParse(
        ReadOnlyMemory<byte> data,
        MetafileLimits? limits,
        [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out MetafileDocument? document,
        out string? error) =>
        TryParse(data, limits, 0, out document, out error);

    /// <summary>
    /// Parse one metafile image already held as a <see cref="ReadOnlyMemory{T}"/> at a specific nesting depth.
    /// </summary>
    /// <param name="data">EMF bytes, a placeable WMF, or a bare WMF.</param>
    /// <param name="limits">Safety bounds; <see langword="null"/> means <see cref="MetafileLimits.Default"/>.</param>
    /// <param name="nestingDepth">The container nesting depth this payload is being parsed at: the caller
    /// passes the outer container's depth plus one (e.g., a decompressed EMZ/WMZ payload). Stored on the returned
    /// document (<see cref="NestingDepth"/>); a depth above <see cref="MetafileLimits.MaxNestingDepth"/> is
    /// rejected with <see cref="NestingTooDeep"/>.</param>
    /// <param name="document">On success, the parsed document.</param>
    /// <param name="error">When not parseable: the reject reason token, for example <see cref="GzipCompressed"/> or
    /// the header's own reason. <see langword="null"/> when parseable.</param>
    /// <returns><see langword="true"/> when a document was produced (including one whose report records an
    /// internal error); otherwise <see langword="false"/> with <paramref name="error"/> set.</returns>
    public static bool TryParse(
        ReadOnlyMemory<byte> data,
        MetafileLimits? limits,
        int nestingDepth,
        [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out MetafileDocument? document,
        out string? error)
    {
        var limitsResolved = limits ?? MetafileLimits.Default;
        document = null;
        error = null;
        try
        {
            var span = data.Span;
            // Depth is checked before size and format, so an over-deep payload is rejected without
            // reading its bytes.
            if (nestingDepth > limitsResolved.MaxNestingDepth)
            {
                error = NestingTooDeep;
            }
            else if (span.Length > limitsResolved.MaxInputBytes)
            {
                error = InputTooLarge;
            }
            else if (EmfHeader.Sniff(span))
            {
                document = ParseEmf(data, limitsResolved, out error);
            }
            else if (WmfPlaceableHeader.Sniff(span) || WmfMetaHeader.Sniff(span))
            {
                document = ParseWmf(data, limitsResolved, out error);
            }
            else
            {
                // 1F 8B is the gzip magic. It is reported separately so callers can tell a
                // compressed container from unrecognised data.
                error = span.Length >= 2 && span[0] == 0x1F && span[1] == 0x8B
                    ? GzipCompressed
                    : UnknownFormat;
            }
        }
        catch (Exception ex)
            when (ex is not OutOfMemoryException)
        {
            // Architecture invariant: a presented input never crashes a parse (fail-closed). This should
            // never fire (the walkers are bounds-checked and length-capped); when it does, the host gets a
            // structured result instead of an exception, and the exception type is recorded so the bug is
            // findable rather than vanishing into an opaque reject.
            var report = new MetafileParseReport(limitsResolved.MaxRetainedIssues);
            // The internal-error outcome is recorded at offset 0 with the exception type name as
            // its reason, and the document carries no records.
            report.Fail(ParseOutcome.InternalError, ex.GetType().Name, 0);
            document = new MetafileDocument(
                data, MetafileKind.Unknown, [], 0, report)
            {
                NestingDepth = nestingDepth,
            };
            error = null;
            return true;
        }

        // The parse helpers build documents without a depth, so the depth is stamped here on every
        // successful path.
        if (document is not null)
        {
            document.NestingDepth = nestingDepth;
        }

        return document is not null;
    }

    private static MetafileDocument? ParseEmf(
        ReadOnlyMemory<byte> data, MetafileLimits limits, out string? error)
    {
        var span = data.Span;
        var headerResult = EmfHeader.TryParse(span, out var header);
        if (headerResult is not null)
        {
            error = headerResult;
            return null;
        }

        var report = new MetafileParseReport(limits.MaxRetainedIssues);
        var predicted = PredictRecordCount(span, limits);
        // An empty prediction shares the empty array instead of allocating a zero-length one.
        var records = predicted == 0 ? [] : new MetafileRecord[predicted];
        var document = new MetafileDocument(
            data, MetafileKind.Emf, records, predicted, report)
        {
            EmfFileHeader = header,
        };
        document.WalkEmf(span, limits);

        // Zero handles and an out-of-range description are advisory issues, and the document is
        // still returned.
        if (header.Handles == 0)
        {
            report.Add(IssueKind.HeaderField, RecordFamily.Emf, EmfRecordTypes.Header, 0,
                "emf-zero-handles");
        }

        if (!header.DescriptionInRange)
        {
            report.Add(IssueKind.HeaderField, RecordFamily.Emf, EmfRecordTypes.Header, 0,
                "emf-description-out-of-range");
        }

        error = null;
        return document;
    }

    /// <summary>
    /// A cheap count predictor for the record output array: counts EMF records (and, for EMR_COMMENT/EMF+
    /// payloads, EMF+ records) as the walk would, capped at <paramref name="limits"/>.MaxRecords.
    /// </summary>
    private static int PredictRecordCount(ReadOnlySpan<byte> data, MetafileLimits limits)
    {
        var reader = new EmfRecordReader(data, limits.MaxRecords);
        var count = 0;
        while (reader.TryRead(out var rec))
        {
            count++;
            if (rec.Type == EmfRecordTypes.Comment &&
                EmfCommentRecord.Validate(rec.Bytes) is null)
            {
                var comment = new EmfCommentRecord(rec.Bytes);
                if (comment.Kind == EmfCommentKind.EmfPlus)
                {
                    // Base offset 0 is enough here because only the number of records matters, not
                    // their positions.
                    var plusReader = new EmfPlusRecordReader(comment.EmfPlusPayload, 0);
                    while (plusReader.TryRead(out _))
                    {
                        count++;
                    }
                }
            }

            // Capping at MaxRecords bounds the allocation even when comments hold many EMF+
            // records.
            if (count >= limits.MaxRecords)
            {
                return limits.MaxRecords;
            }
        }

        return count;
    }

    private void WalkEmf(ReadOnlySpan<byte> data, MetafileLimits limits)
    {
        var report = this.Report;
        var reader = new EmfRecordReader(data, limits.MaxRecords);
        var index = 0;
        var walked = 0;
        var emfPlusStarted = false;
        var continuedState = new ContinuedObjectState();
        var overflow = false;
        EmfRecord rec;
        while (reader.TryRead(out rec))
        {
            // The array was sized by PredictRecordCount, which also counts the EMF+ records inside
            // comments. If the walk needs a slot past that size, it stops here and reports
            // TooManyRecords rather than writing out of range.
            if (index >= this.records.Length)
            {
                overflow = true;
                break;
            }

            walked++;
            var status = RecordStatus.Ok;
            if (!EmfRecordTypes.IsKnown(rec.Type))
            {
                status = RecordStatus.Unknown;
                report.AddUnknown(RecordFamily.Emf, rec.Type, rec.Offset);
            }
            else
            {
                // Presented-file validation: a known type whose structure lies (FillPath cb=24 vs
                // PathSize=2^30) is Malformed, not merely suspect.
                var malformedReason = EmfRecordValidator.Validate(rec.Type, rec.Bytes, limits);
                if (malformedReason is not null)
                {
                    status = RecordStatus.Malformed;
                    report.Add(IssueKind.MalformedRecord, RecordFamily.Emf, rec.Type,
                        rec.Offset, malformedReason);
                }
                else if (EmfRecordTypes.IsDrawing(rec.Kind))
                {
                    this.GdiDrawingRecords++;
                }
            }

            // A size that is not a multiple of 4 is noted but does not stop the walk or change the
            // record's status.
            if ((rec.Size & 3) != 0)
            {
                report.Add(IssueKind.UnalignedRecordSize, RecordFamily.Emf, rec.Type,
                    rec.Offset, "size-not-multiple-of-4");
            }

            this.records[index++] = new MetafileRecord(
                rec.Offset, rec.Size, rec.Type, 0, RecordFamily.Emf, status);

            // Only comments that passed validation are opened. An Unknown or Malformed comment is
            // recorded but its EMF+ payload is never walked, which matches the predictor's use of
            // Validate.
            if (status != RecordStatus.Ok || rec.Type != EmfRecordTypes.Comment)
            {
                continue;
            }

            var comment = new EmfCommentRecord(rec.Bytes);
            if (comment.Kind == EmfCommentKind.EmfPlus)
            {
                // The EMF+ payload is taken to begin 16 bytes into the EMR_COMMENT record, so
                // adding 16 makes every EMF+ record offset absolute within the file rather than
                // relative to the comment.
                index = WalkEmfPlus(comment.EmfPlusPayload, rec.Offset + 16,
                    index, limits, ref emfPlusStarted, ref continuedState);
            }
        }

        // Flush runs before the stop reason is examined so that objects left open by a truncated
        // walk are still published, marked incomplete.
        continuedState.Flush(this);

        var header = this.EmfFileHeader!.Value;
        // After a break on overflow, the reader has not stopped by itself and its Stop value does
        // not describe the cause, so the overflow flag takes precedence.
        var walkStop = overflow ? WalkStop.TooManyRecords : reader.Stop;
        switch (walkStop)
        {
            case WalkStop.EndOfFile:
                if (reader.Position < data.Length)
                {
                    report.Add(IssueKind.TrailingBytes, RecordFamily.Emf, 0, reader.Position,
                        "bytes-after-eof");
                }

                break;
            case WalkStop.EndOfData:
                report.Fail(ParseOutcome.Truncated, "no-eof-record", reader.Position);
                break;
            case WalkStop.TruncatedHeader:
                report.Fail(ParseOutcome.Truncated, "truncated-record-header", reader.Position);
                break;
            case WalkStop.RecordTooSmall:
                report.Fail(ParseOutcome.Corrupt, "record-size-below-header", reader.Position);
                break;
            case WalkStop.RecordOverrun:
                report.Fail(ParseOutcome.Corrupt, "record-size-overruns-data", reader.Position);
                break;
            case WalkStop.TooManyRecords:
                report.Fail(ParseOutcome.LimitExceeded, "too-many-records", reader.Position);
                break;
        }

        // Header cross-checks run only on a walk that reached EMR_EOF. walked counts EMF records
        // alone, not EMF+ ones, which is the same unit as header.Records.
        if (report.IsComplete)
        {
            if ((int)header.Records != walked)
            {
                report.Add(IssueKind.RecordCountMismatch, RecordFamily.Emf, 0, 0,
                    "emf-header-records");
            }

            if ((int)header.Bytes != reader.Position)
            {
                report.Add(IssueKind.SizeMismatch, RecordFamily.Emf, 0, 0, "emf-header-bytes");
            }
        }
    }

    /// <summary>Walk an EMF+ record chain embedded in an EMR_COMMENT payload; returns the updated total count.</summary>
    private int WalkEmfPlus(
        ReadOnlySpan<byte> payload, int baseOffset, int walked, MetafileLimits limits,
        ref bool emfPlusStarted, ref ContinuedObjectState continued)
    {
        var report = this.Report;
        var reader = new EmfPlusRecordReader(payload, baseOffset);
        // EMF and EMF+ records share one index space in this.records. The length check stops an
        // embedded chain from writing past the predicted array, and the caller then sees the full
        // array on its next iteration.
        while (walked < this.records.Length && reader.TryRead(out var rec))
        {
            this.EmfPlusRecords++;
            var status = RecordStatus.Ok;
            if (!EmfPlusRecordTypes.IsKnown(rec.Type))
            {
                status = RecordStatus.Unknown;
                report.AddUnknown(RecordFamily.EmfPlus, rec.Type, rec.Offset);
            }
            else if (EmfPlusRecordValidator.Validate(rec.Type, rec.Flags, rec.Data, limits)
                is { } malformedReason)
            {
                status = RecordStatus.Malformed;
                report.Add(IssueKind.MalformedRecord, RecordFamily.EmfPlus, rec.Type, rec.Offset,
                    malformedReason);
            }

            // Only the first valid EMF+ header decides Kind. Later headers, including ones in
            // other comments, leave it unchanged because emfPlusStarted is shared across the whole
            // walk by ref.
            if (rec.Kind == EmfPlusRecordType.Header && status == RecordStatus.Ok && !emfPlusStarted)
            {
                emfPlusStarted = true;
                var emfPlusHeader = new EmfPlusHeaderRecord(rec.Data, rec.Flags);
                this.Kind = emfPlusHeader.IsDual ? MetafileKind.EmfPlusDual : MetafileKind.EmfPlusOnly;
            }
            else if (!emfPlusStarted && this.EmfPlusRecords == 1)
            {
                report.Add(IssueKind.EmfPlusWithoutHeader, RecordFamily.EmfPlus, rec.Type, rec.Offset,
                    "first-emfplus-record-not-header");
            }

            this.records[walked++] = new MetafileRecord(
                rec.Offset, rec.Bytes.Length, rec.Type, rec.Flags, RecordFamily.EmfPlus, status);

            if (rec.Kind == EmfPlusRecordType.Object)
            {
                if (status == RecordStatus.Ok)
                {
                    // walked was already incremented, so walked - 1 is the index this record was
                    // just stored at.
                    continued.OnObject(
                        this, new EmfPlusObjectRecord(rec.Data, rec.Flags), walked - 1, rec.Offset);
                }
                else
                {
                    // The low byte of the flags carries the object id. A rejected chunk marks any
                    // object in progress with that id, so its assembly is later reported as
                    // malformed rather than complete.
                    continued.PoisonObject((byte)rec.Flags);
                }
            }
        }

        if (reader.Stop is not WalkStop.EndOfData and not WalkStop.EndOfFile)
        {
            report.Add(IssueKind.EmfPlusFraming, RecordFamily.EmfPlus, 0, reader.Position,
                reader.Stop switch
                {
                    WalkStop.RecordTooSmall => "emfplus-size-below-header",
                    WalkStop.DataSizeOverrun => "emfplus-datasize-overruns-size",
                    _ => "emfplus-size-overruns-comment",
                });
        }
        else if (reader.TrailingBytes != 0)
        {
            report.Add(IssueKind.TrailingBytes, RecordFamily.EmfPlus, 0, reader.Position,
                "emfplus-comment-tail");
        }

        return walked;
    }

    /// <summary>
    /// Append one continued object's chunks directly to a caller-supplied span, returning the number
    /// of bytes written.
    /// </summary>
    /// <remarks>
    /// Chunks are taken in record-index order from <paramref name="obj"/>'s first/last record window, skipping
    /// records that are invalid or belong to another object id. Output stops at the end of
    /// <paramref name="destination"/>.
    /// </remarks>
    public int AssembleContinuedObject(in EmfPlusContinuedObject obj, Span<byte> destination)
    {
        var span = this.Data.Span;
        var written = 0;
        // The first/last window can include records of other object ids or other families
        // interleaved between the chunks. The filter below keeps only valid Object records whose
        // low flag byte matches this object's id.
        for (var i = obj.FirstRecord; i <= obj.LastRecord; i++)
        {
            var rec = this.records[i];
            if (!rec.IsValid || rec.Family != RecordFamily.EmfPlus || rec.Type != EmfPlusRecordTypes.Object ||
                (byte)rec.Flags != obj.ObjectId)
            {
                continue;
            }

            var recordBytes = rec.Slice(span);
            // DataSize is the 32-bit field at byte 8 of the 12-byte EMF+ record header, and the
            // object payload follows it. This re-derives from the file bytes the same Data span
            // that the walk validated.
            var dataSize = (int)Le.U32(recordBytes, 8);
            var single = new EmfPlusObjectRecord(recordBytes.Slice(12, dataSize), rec.Flags);
            var chunk = single.Chunk;
            // Output is silently cut at the destination's end. A caller that wants the whole
            // object should size destination from obj's declared total.
            var take = Math.Min(chunk.Length, destination.Length - written);
            chunk[..take].CopyTo(destination[written..]);
            written += take;
        }

        return written;
    }

    private static MetafileDocument? ParseWmf(
        ReadOnlyMemory<byte> data, MetafileLimits limits, out string? error)
    {
        var span = data.Span;
        WmfPlaceableHeader? placeable = WmfPlaceableHeader.TryParse(span, out var placeableHeader)
            ? placeableHeader
            : null;
        // When a placeable header is present, the Type-16 header and all offsets derived from
        // wmfStart begin right after it.
        var wmfStart = placeable.HasValue ? WmfPlaceableHeader.Size : 0;
        var headerResult = WmfMetaHeader.TryParse(span[wmfStart..], out var header);
        if (headerResult is not null)
        {
            error = headerResult;
            return null;
        }

        var report = new MetafileParseReport(limits.MaxRetainedIssues);
        if (placeable.HasValue)
        {
            var ph = placeable.Value;
            if (!ph.ChecksumValid)
            {
                // The checksum is reported at the last 16-bit word of the placeable header.
                report.Add(IssueKind.PlaceableChecksum, RecordFamily.Wmf,
                    0, WmfPlaceableHeader.Size - 2,
                    "placeable-checksum");
            }

            if (ph.Inch == 0)
            {
                report.Add(IssueKind.HeaderField, RecordFamily.Wmf,
                    0, 14, "placeable-zero-inch");
            }
        }

        if (header.HeaderSizeWords != 9)
        {
            report.Add(IssueKind.HeaderField, RecordFamily.Wmf, 0, wmfStart + 2,
                "wmf-header-size-not-9");
        }

        if (header.NumberOfObjects > limits.MaxObjectHandles)
        {
            report.Add(IssueKind.HeaderField, RecordFamily.Wmf, 0, wmfStart + 10,
                "wmf-too-many-objects");
        }

        // HeaderSizeWords counts 16-bit words, so the expected 9 gives records starting 18 bytes
        // after wmfStart. A nonstandard value is flagged above but still used here.
        var recordsStart = wmfStart + header.HeaderSizeWords * 2;
        var recordSpan = span[recordsStart..];

        // Count first (same two-pass pattern as PredictRecordCount: the forward-only reader is
        // never rewound), then fill an array, then wrap as the document.
        var countReader = new WmfRecordReader(recordSpan, recordsStart, limits.MaxRecords);
        // This first pass only counts records. The second reader below, built with the same span
        // and limits, yields the same sequence to fill the array.
        while (countReader.TryRead(out _))
        {
        }

        // The array is sized exactly from the first pass, so index never exceeds it.
        var recordsArray = countReader.Count == 0 ? [] : new MetafileRecord[countReader.Count];
        var document = new MetafileDocument(
            data,
            placeable is null ? MetafileKind.Wmf : MetafileKind.WmfPlaceable,
            recordsArray, countReader.Count, report)
        {
            Placeable = placeable,
            WmfHeader = header,
        };

        var reader = new WmfRecordReader(recordSpan, recordsStart, limits.MaxRecords);
        var index = 0;
        while (reader.TryRead(out var rec))
        {
            var status = RecordStatus.Ok;
            // Escape records are inspected for embedded EMF only when their type is known and they
            // pass validation.
            if (!WmfRecordTypes.IsKnown(rec.Function))
            {
                status = RecordStatus.Unknown;
                report.AddUnknown(RecordFamily.Wmf, rec.Function, rec.Offset);
            }
            else if (WmfRecordValidator.Validate(rec.Function, rec.Bytes, limits)
                is { } malformedReason)
            {
                status = RecordStatus.Malformed;
                report.Add(IssueKind.MalformedRecord, RecordFamily.Wmf, rec.Function, rec.Offset,
                    malformedReason);
            }
            else if (rec.Kind == WmfRecordType.Escape)
            {
                var escape = new WmfEscapeRecord(rec.Params);
                if (escape.IsEmbeddedEmfChunk)
                {
                    document.EmbeddedEmfChunks++;
                }
            }

            recordsArray[index++] = new MetafileRecord(
                rec.Offset, rec.Bytes.Length, rec.Function, 0, RecordFamily.Wmf, status);
        }

        switch (reader.Stop)
        {
            case WalkStop.EndOfFile:
                // Trailing bytes and the size check apply only to a walk that ended on the EOF
                // record.
                if (reader.TrailingBytes != 0)
                {
                    report.Add(IssueKind.TrailingBytes, RecordFamily.Wmf, 0, reader.Position,
                        "bytes-after-eof");
                }

                // SizeWords is multiplied as ulong so a large value cannot overflow. The
                // comparison excludes the placeable header. For example, SizeWords 100 must equal
                // 200 bytes walked from wmfStart.
                if ((long)(header.SizeWords * 2ul) != reader.Position - wmfStart)
                {
                    report.Add(IssueKind.SizeMismatch, RecordFamily.Wmf, 0, wmfStart + 6,
                        "wmf-header-size-words");
                }

                break;
            case WalkStop.EndOfData:
                report.Fail(ParseOutcome.Truncated, "no-eof-record", reader.Position);
                break;
            case WalkStop.TruncatedHeader:
                report.Fail(ParseOutcome.Truncated, "truncated-record-header", reader.Position);
                break;
            case WalkStop.RecordTooSmall:
                report.Fail(ParseOutcome.Corrupt, "record-size-below-header", reader.Position);
                break;
            case WalkStop.RecordOverrun:
                report.Fail(ParseOutcome.Corrupt, "record-size-overruns-data", reader.Position);
                break;
            case WalkStop.TooManyRecords:
                report.Fail(ParseOutcome.LimitExceeded, "too-many-records", reader.Position);
                break;
        }

        error = null;
        return document;
    }

    /// <summary>
    /// Assemble the EMF image embedded across WMF escape records carrying enhanced-metafile chunks
    /// (the first chunk declares the total size). Null when absent or invalid.
    /// </summary>
    public byte[]? AssembleEmbeddedEmf(MetafileLimits? limits = null)
    {
        limits ??= MetafileLimits.Default;
        // The chunk count found during the walk lets a document with no embedded EMF return null
        // without scanning its records.
        if (this.EmbeddedEmfChunks == 0)
        {
            return null;
        }

        var span = this.Data.Span;
        byte[]? result = null;
        var written = 0;
        foreach (var rec in this.Records)
        {
            // Unknown or malformed escapes are skipped, so a chunk rejected during the walk never
            // contributes bytes.
            if (rec.Family != RecordFamily.Wmf || rec.Type != WmfRecordTypes.Escape || !rec.IsValid)
            {
                continue;
            }

            // A WMF record begins with a 4-byte size and a 2-byte function, so parameters start at
            // byte 6. This matches rec.Params as used during the walk.
            var esc = new WmfEscapeRecord(rec.Slice(span).Slice(6));
            if (!esc.IsEmbeddedEmfChunk)
            {
                continue;
            }

            if (result is null)
            {
                var size = esc.EmbeddedEmfSize;
                // Only the first embedded chunk's declared size sets the buffer. Zero, or anything
                // above MaxContinuedObjectBytes, yields null before any allocation.
                if (size == 0 || size > (uint)limits.MaxContinuedObjectBytes)
                {
                    return null;
                }

                result = new byte[size];
            }

            var chunk = esc.EmbeddedEmfChunk;
            // A chunk that would run past the declared size discards the whole result instead of
            // truncating it.
            if (chunk.Length > result.Length - written)
            {
                return null;
            }

            chunk.CopyTo(result.AsSpan(written));
            written += chunk.Length;
        }

        // Chunks that fall short of the declared size also yield null. For example, a declared
        // size of 1000 with 600 bytes copied returns null.
        return result is not null && written == result.Length ? result : null;
    }

    /// <summary>
    /// Tracks continued EMF+ objects per object id while records are walked in order: each slot holds the first
    /// and last record index, the declared total size, the bytes seen so far and whether a chunk was malformed.
    /// </summary>
    private struct ContinuedObjectState
    {
        private (int First, int Last, uint Total, long Got, bool Malformed)[]? slots;
        private List<EmfPlusContinuedObject>? completed;

        /// <summary>Feed one EMF+ object record; reports issues on <paramref name="doc"/>.</summary>
        public void OnObject(MetafileDocument doc, EmfPlusObjectRecord obj, int recordIndex, int offset)
        {
            var id = obj.ObjectId;
            ref var slot = ref Slot(id);
            if (obj.IsContinued)
            {
                if (slot.First < 0)
                {
                    // The first continued chunk fixes the declared total. Later chunks that
                    // declare a different total are reported but do not replace it.
                    slot = (recordIndex, recordIndex, obj.TotalObjectSize, 0, false);
                }
                else if (slot.Total != obj.TotalObjectSize)
                {
                    doc.Report.Add(IssueKind.EmfPlusContinuation, RecordFamily.EmfPlus,
                        EmfPlusRecordTypes.Object, offset, "continued-total-changed");
                }

                slot.Last = recordIndex;
                slot.Got += obj.Chunk.Length;
                // Completion fires as soon as the running byte count reaches the declared total.
                // An overshoot is detected in Complete, not here.
                if (slot.Got >= slot.Total)
                {
                    Complete(doc, id, ref slot, offset);
                }
            }
            else if (slot.First >= 0)
            {
                slot.Last = recordIndex;
                slot.Got += obj.Chunk.Length;
                Complete(doc, id, ref slot, offset);
            }
        }

        /// <summary>Mark an object in progress as carrying a chunk whose record failed validation.</summary>
        public void PoisonObject(byte id)
        {
            // A poison with no object in progress for that id is ignored, because there is nothing
            // to mark.
            if (this.slots is null || this.slots[id].First < 0)
            {
                return;
            }

            this.slots[id].Malformed = true;
        }

        /// <summary>
        /// End of walk: report every object still in progress as incomplete, then publish all objects to
        /// <paramref name="doc"/>.
        /// </summary>
        public void Flush(MetafileDocument doc)
        {
            if (this.slots is not null)
            {
                for (var id = 0; id < this.slots.Length; id++)
                {
                    ref var slot = ref this.slots[id];
                    if (slot.First < 0)
                    {
                        continue;
                    }

                    // Objects still open at the end of the walk are published with complete set to
                    // false, and each is reported at its first record's offset.
                    doc.Report.Add(IssueKind.EmfPlusContinuation, RecordFamily.EmfPlus,
                        EmfPlusRecordTypes.Object, doc.records[slot.First].Offset, "continued-incomplete");
                    (this.completed ??= [])
                        .Add(new EmfPlusContinuedObject((byte)id, slot.First, slot.Last, slot.Total, false));
                }
            }

            if (this.completed is not null)
            {
                // The empty default list is replaced only when at least one object was seen.
                doc.ContinuedObjects = this.completed;
            }
        }

        private void Complete(MetafileDocument doc, byte id, ref (int First, int Last, uint Total, long Got, bool Malformed) slot, int offset)
        {
            // An object counts as whole only when exactly the declared number of bytes arrived and
            // no chunk was poisoned.
            var total = slot.Got == slot.Total && !slot.Malformed;
            if (slot.Malformed)
            {
                doc.Report.Add(IssueKind.EmfPlusContinuation, RecordFamily.EmfPlus,
                    EmfPlusRecordTypes.Object, offset, "continued-malformed-chunk");
            }
            else if (!total)
            {
                doc.Report.Add(IssueKind.EmfPlusContinuation, RecordFamily.EmfPlus,
                    EmfPlusRecordTypes.Object, offset,
                    slot.Got > slot.Total ? "continued-overrun" : "continued-short");
            }

            (this.completed ??= [])
                .Add(new EmfPlusContinuedObject(id, slot.First, slot.Last, slot.Total, total));
            // Resetting First to -1 frees the id, so a later continued record with the same id
            // starts a new object.
            slot = (-1, -1, 0, 0, false);
        }

        private ref (int First, int Last, uint Total, long Got, bool Malformed) Slot(
            byte id)
        {
            if (this.slots is null)
            {
                // One slot per possible byte id. First = -1 marks a free slot, and the array is
                // allocated only on the first object record.
                this.slots = new (int, int, uint, long, bool)[256];
                this.slots.AsSpan().Fill((-1, -1, 0, 0, false));
            }

            return ref this.slots[id];
        }
    }
}
