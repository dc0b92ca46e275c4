/*
 * Plays EMF+ records onto a Skia canvas, placing the metafile's device frame inside the
 * destination rectangle and, when the document has an EMF fallback, keeping an EmfPlayer for the
 * inherited EMF layer. A static scan, cached once per document, gathers a sorted set of
 * unsupported record and object names, and CannotPlayReason joins them into one reason string. The
 * clip code turns clip rectangles, paths and regions into device-space paths and combines them
 * with Skia path operations within point and work limits. Every path it creates is tracked for
 * disposal and swept when no graphics state still uses it. SetClip only marks the clip as changed,
 * and ApplyClip later pushes it to the canvas inside its own save level.
 */
using System.Buffers.Binary;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Lornetec.Metafile.Abstractions;
using Lornetec.Metafile.EmfPlus;
using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

/// <summary>
/// Plays the EMF+ vector plane over the inherited EMF mapping layer.
/// </summary>
internal sealed partial class EmfPlusPlayer : IDisposable
{
    /// <summary>
    /// Leads every reason string built by CannotPlayReason and is followed by a colon.
    /// </summary>
    public const string UnsupportedPrefix = "emfplus-unsupported";

    /// <summary>
    /// Cache of scan results keyed by document, so each document is scanned once and its entry goes
    /// away with the document.
    /// </summary>
    private static readonly ConditionalWeakTable<MetafileDocument, SortedSet<string>> Unsupported = new();
    private static readonly byte[] SharedBytes;

    private readonly MetafileDocument _doc;
    private readonly SKCanvas _canvas;
    private readonly IMetafileFonts _fonts;
    private readonly MetafilePlayOptions _options;
    private readonly MetafileImageCache _images;
    private readonly MetafilePlayResult _result = new();
    private readonly SKRect _destinationRect;
    private readonly SKRect _clipRect;
    /// <summary>
    /// The device frame grown by eight times its width and height on each side, with sizes under 1
    /// counted as 1; FullDevicePath uses it for "everything" in clip operations.
    /// </summary>
    private readonly SKRect _fullDevice;
    /// <summary>
    /// Placement followed by the canvas matrix captured at construction; ApplyClip sets it before
    /// clipping with device-space paths.
    /// </summary>
    private readonly SKMatrix _surfaceMatrix;
    private readonly SKMatrix _cumulative;
    /// <summary>
    /// Multi-record objects keyed by the index of their last record.
    /// </summary>
    private readonly Dictionary<int, EmfPlusContinuedObject> _continuedByLast = new();
    /// <summary>
    /// Object slots, 64 of them.
    /// </summary>
    private readonly PlusObject?[] _objects = new PlusObject?[64];
    private readonly Dictionary<int, (MetafileDocument Document, MetafileImageCache Images)> _nestedMetafiles = new();
    /// <summary>
    /// Saved graphics states; CollectClipPaths treats the clip paths they hold as live.
    /// </summary>
    private readonly List<(uint SaveId, bool Stack, GraphicsState State)> _stack = new();
    private readonly SKPaint _boundaryPaint;
    private readonly SKPaint _fillPaint;
    private readonly Dictionary<(int Id, SKColor First, SKColor Second), SKImage> _gradientScratch = new();
    private readonly Dictionary<PlusBrush, (SKImage Bitmap, SKSizeI PixelSize)> _hatchScratch = new(ReferenceEqualityComparer.Instance);
    private readonly List<SKPath> _clipPaths = new();
    private readonly List<IDisposable> _disposables = new();
    private readonly EmfPlayer? _inherited;

    private GraphicsState _state = GraphicsState.Initial();
    private float _vx = 96;
    private float _vy = 96;
    private bool _active = true;
    /// <summary>
    /// Save count returned by the canvas for the level ApplyClip opened, or -1 when no such level
    /// is open.
    /// </summary>
    private int _bypassSave = -1;
    /// <summary>
    /// Set by SetClip when the effective clip path changes, and cleared by ApplyClip once the
    /// canvas matches it.
    /// </summary>
    private bool _boundaryChanged;
    private PlayBudget _budget;
    /// <summary>
    /// Running total of path points used in boolean clip operations, checked against MaxClipWork.
    /// </summary>
    private long _clipWork;
    /// <summary>
    /// Number of tracked clip paths that triggers a sweep in SetClip; CollectClipPaths resets it.
    /// </summary>
    private int _clipPathsGcThreshold = 256;
    private long _gradientScratchBytes;
    private readonly Dictionary<(string Name, bool Bold, bool Italic, int World), SKTypeface> _faces = new();
    private readonly Dictionary<SKTypeface, SKFont> _fonts_cache = new(ReferenceEqualityComparer.Instance);
    private readonly Dictionary<SKTypeface, (float Ascent, float Lead)> _metrics = new(ReferenceEqualityComparer.Instance);

    private EmfPlusPlayer(
        MetafileDocument doc,
        SKCanvas canvas,
        SKRect frameDestination,
        SKRect contentClip,
        IMetafileFonts fonts,
        MetafilePlayOptions options,
        MetafileImageCache images)
    {
        _doc = doc;
        _canvas = canvas;
        _fonts = fonts;
        _options = options;
        _images = images;
        _destinationRect = frameDestination;
        _clipRect = contentClip;
        _cumulative = canvas.TotalMatrix;
        var deviceFrame = MetafilePlayer.DeviceFrame(doc);
        // Maps device frame units to destination units. For a device frame of (50,0,250,100) and a
        // destination of (10,20,410,220), the scale is 2 on both axes and the x translation is 10
        // - 50*2 = -90, so device x 50 lands at 10.
        var scaleX = frameDestination.Width / deviceFrame.Width;
        var scaleY = frameDestination.Height / deviceFrame.Height;
        var placement = SKMatrix.CreateScaleTranslation(
            scaleX,
            scaleY,
            frameDestination.Left - deviceFrame.Left * frameDestination.Width / deviceFrame.Width,
            frameDestination.Top - deviceFrame.Top * frameDestination.Height / deviceFrame.Height);
        // PreConcat applies the placement first and the canvas's existing matrix after it.
        _surfaceMatrix = _cumulative.PreConcat(placement);
        // Example: a 100 by 50 frame grows by 800 and 400 on each side and becomes 1700 by 850.
        _fullDevice = SKRect.Inflate(
            deviceFrame,
            Math.Max(deviceFrame.Width, 1) * 8,
            Math.Max(deviceFrame.Height, 1) * 8);

        // When two continuations share a last record, the later one replaces the earlier.
        foreach (var continuation in doc.ContinuedObjects)
        {
            _continuedByLast[continuation.LastRecord] = continuation;
        }

        _boundaryPaint = new SKPaint
        {
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
        };
        _fillPaint = new SKPaint { IsAntialias = true };
        // The EMF player is created only for documents with an EMF fallback; otherwise _inherited
        // stays null.
        if (HasEmfFallback(doc))
        {
            _inherited = new EmfPlayer(doc, canvas, frameDestination, contentClip, fonts, options, images);
        }
    }

    /// <summary>
    /// Plays an EMF+ document over its inherited EMF fallback mapping.
    /// </summary>
    public static MetafilePlayResult Play(
        MetafileDocument doc,
        SKCanvas canvas,
        SKRect frameDestination,
        SKRect contentClip,
        IMetafileFonts fonts,
        MetafilePlayOptions options,
        MetafileImageCache images)
    {
        // The using statement disposes the player after Play returns or throws.
        using var player = new EmfPlusPlayer(doc, canvas, frameDestination, contentClip, fonts, options, images);
        return player.Play();
    }

    /// <summary>
    /// Builds the single deterministic EMF+ unsupported-content reason.
    /// </summary>
    public static string? CannotPlayReason(MetafileDocument doc)
    {
        var unsupported = UnsupportedRecords(doc);
        // Example: names {"A","B"} give "emfplus-unsupported:A,B". The set sorts ordinally, so the
        // string is the same on every run.
        return unsupported.Count == 0 ? null : $"{UnsupportedPrefix}:" + string.Join(',', unsupported);
    }

    /// <summary>
    /// Collects sorted unsupported vector/object-data diagnostics.
    /// </summary>
    public static SortedSet<string> UnsupportedRecords(MetafileDocument doc)
        => Unsupported.GetValue(doc, CollectUnsupported);

    /// <summary>
    /// Walks every EMF+ record once. Unknown or unsupported types are added by name. Valid records
    /// are shown to the object census. Object records are then sorted by object type, and image,
    /// brush and pen payloads are inspected more closely.
    /// </summary>
    private static SortedSet<string> CollectUnsupported(MetafileDocument d)
    {
        var result = new SortedSet<string>(StringComparer.Ordinal);
        // Indices of the second and later records of each continued object. Example: FirstRecord 5
        // and LastRecord 7 give {6,7}.
        HashSet<int>? chunks = null;
        // Continued objects keyed by their first record, so the first chunk can find the whole
        // object.
        Dictionary<int, EmfPlusContinuedObject>? complete = null;
        // Scratch space for the image branch, sliced to the length AssembleContinuedObject
        // returns.
        Span<byte> assembly = stackalloc byte[32];
        foreach (var continuation in d.ContinuedObjects)
        {
            (complete ??= new())[continuation.FirstRecord] = continuation;
            for (var chunk = continuation.FirstRecord + 1; chunk <= continuation.LastRecord; chunk++)
            {
                (chunks ??= new()).Add(chunk);
            }
        }

        var span = d.Data.Span;
        var records = d.Records;
        var objects = new ObjectCensus(d, result);
        for (var index = 0; index < records.Length; index++)
        {
            var record = records[index];
            if (record.Family != RecordFamily.EmfPlus)
            {
                continue;
            }

            if (record.Status == RecordStatus.Unknown)
            {
                result.Add(EmfPlusRecordTypes.Name((ushort)record.Type));
                continue;
            }

            var type = (EmfPlusRecordType)(ushort)record.Type;
            if (!IsSupported(type))
            {
                result.Add(EmfPlusRecordTypes.Name((ushort)record.Type));
                continue;
            }
            if (record.IsValid)
            {
                objects.Observe(type, record.Flags, PayloadOf(record, span));
            }

            // Only valid Object records go past here, and only their first or sole chunk. Later
            // chunks belong to a continuation that was already handled at its first record.
            if (type != EmfPlusRecordType.Object || !record.IsValid || chunks?.Contains(index) == true)
            {
                continue;
            }

            var chunk = new EmfPlusObjectRecord(PayloadOf(record, span), record.Flags);
            EmfPlusContinuedObject? continuation = null;
            if (complete is not null && complete.TryGetValue(index, out var found))
            {
                continuation = found;
            }
            switch (chunk.ObjectType)
            {
                case EmfPlusObjectType.Image:
                    var image = continuation is { } metafileImage
                        ? assembly[..d.AssembleContinuedObject(metafileImage, assembly)]
                        : chunk.Chunk;
                    // A pinned-image reason takes the place of the nested-metafile scan.
                    var pinned = PinnedImageReason(image);
                    if (pinned is not null)
                    {
                        result.Add(pinned);
                    }
                    else if (image.Length >= 8 && Le.U32(image, 4) == 2)
                    {
                        ScanContinued(d, chunk.Chunk, continuation, result, InspectMetafileImage);
                    }
                    objects.Assign(chunk.ObjectId, index, continuation);
                    break;
                case EmfPlusObjectType.ImageAttributes:
                    objects.AssignWhollyContained(chunk.ObjectId, chunk.Chunk);
                    break;
                case EmfPlusObjectType.Brush:
                case EmfPlusObjectType.Pen:
                    // Brushes and pens share the scan and the census call. Only the inspector
                    // differs.
                    UnsupportedObject inspect;
                    if (chunk.ObjectType == EmfPlusObjectType.Brush)
                    {
                        inspect = InspectBrush;
                    }
                    else
                    {
                        inspect = InspectPen;
                    }
                    ScanContinued(d, chunk.Chunk, continuation, result, inspect);
                    objects.AssignMutable(chunk.ObjectId, chunk.ObjectType, index, continuation);
                    break;
                case EmfPlusObjectType.Path:
                case EmfPlusObjectType.Region:
                case EmfPlusObjectType.Font:
                case EmfPlusObjectType.StringFormat:
                case EmfPlusObjectType.CustomLineCap:
                    objects.AssignWhollyContained(chunk.ObjectId);
                    break;
                default:
                    // Any other object type is reported as "Object(type)" but still takes its slot
                    // in the census.
                    result.Add($"Object({chunk.ObjectType})");
                    objects.AssignWhollyContained(chunk.ObjectId);
                    break;
            }
        }
        return result;
    }

    /// <summary>
    /// Runs inspect over the whole object. For a continued object, the chunks are first assembled
    /// into a pooled buffer of TotalSize bytes. Incomplete continuations are skipped without a
    /// diagnostic.
    /// </summary>
    private static void ScanContinued(
        MetafileDocument doc,
        ReadOnlySpan<byte> chunk,
        EmfPlusContinuedObject? continuation,
        SortedSet<string> result,
        UnsupportedObject inspect)
    {
        byte[]? rented = null;
        try
        {
            var bytes = chunk;
            if (continuation is { } complete)
            {
                if (!complete.Complete)
                {
                    return;
                }

                rented = System.Buffers.ArrayPool<byte>.Shared.Rent((int)complete.TotalSize);
                // A rented array can be longer than requested, so the span is cut to the length
                // actually assembled.
                bytes = rented.AsSpan()[..doc.AssembleContinuedObject(complete, rented)];
            }

            var reason = inspect(bytes, doc);
            if (reason is not null)
            {
                result.Add(reason);
            }
        }
        finally
        {
            // The finally block returns the pooled buffer even when the inspector throws.
            if (rented is not null)
            {
                System.Buffers.ArrayPool<byte>.Shared.Return(rented);
            }
        }
    }

    /// <summary>
    /// Reads the image as a nested metafile one level deeper than the outer document. Among read
    /// failures, only "nesting-too-deep" is reported; the others yield no reason.
    /// </summary>
    private static string? InspectMetafileImage(ReadOnlySpan<byte> bytes, MetafileDocument doc)
    {
        if (!TryReadNested(bytes, MetafileLimits.Default, doc.NestingDepth + 1, out var nested, out var read))
        {
            return read == "nesting-too-deep"
                ? $"Image(Metafile {read})"
                : null;
        }

        var reason = MetafilePlayer.CannotPlayReason(nested!);
        // Commas become spaces so that the nested reason stays one entry in the outer
        // comma-separated list.
        return reason is null ? null : $"Image(Metafile {reason.Replace(',', ' ')})";
    }

    private static string? InspectBrush(ReadOnlySpan<byte> bytes, MetafileDocument doc)
    {
        // Only brushes whose 32-bit value at offset 4 equals 2 are inspected; all others give no
        // reason.
        if (bytes.Length < 8 || Le.U32(bytes, 4) != 2)
        {
            return null;
        }

        var brush = EmfPlusObjectReader.ReadBrush(bytes, MetafileLimits.Default, out _);
        // Only the description is needed, so the brush's boundary path is disposed right away.
        brush?.Boundary?.Dispose();
        return DescribeBrush(brush);
    }

    /// <summary>
    /// Handles the clip records. The combine mode is bits 8 to 11 of the flags, and the object id
    /// is the low byte. Example: flags 0x0103 give mode 1 and object 3.
    /// </summary>
    private void PlayClipRecord(EmfPlusRecordType type, ushort flags, ReadOnlySpan<byte> payload)
    {
        var mode = flags >> 8 & 15;
        switch (type)
        {
            case EmfPlusRecordType.ResetClip:
                SetClip(null);
                return;
            case EmfPlusRecordType.OffsetClip:
                OffsetClip(Le.F32(payload, 0), Le.F32(payload, 4));
                return;
            case EmfPlusRecordType.SetClipRect:
                if (!EmfPlusObjectReader.TryReadRect(payload, 0, false, out var rect))
                {
                    _result.Note("malformed:SetClipRect");
                    return;
                }
                using (var builder = new SKPathBuilder())
                {
                    // Standardizing reorders inverted corners, so a rectangle given with negative
                    // size still encloses area.
                    builder.AddRect(rect.Standardized, SKPathDirection.Clockwise);
                    using var path = builder.Detach();
                    CombineClip(ToDevice(path), mode);
                }
                return;
            case EmfPlusRecordType.SetClipPath:
                var clipPath = Lookup<PlusPathObject>(flags & 255u, "clip-path");
                if (clipPath is not null)
                {
                    CombineClip(ToDevice(clipPath.Path), mode);
                }
                return;
            case EmfPlusRecordType.SetClipRegion:
                var region = Lookup<PlusRegion>(flags & 255u, "clip-region");
                if (region is not null)
                {
                    var regionPath = RegionToPath(region.Root, out var infinite);
                    // Null without the infinite flag means the region conversion failed, so the
                    // clip stays as it is.
                    if (regionPath is null && !infinite)
                    {
                        return;
                    }
                    if (infinite)
                    {
                        CombineInfiniteClip(mode);
                        return;
                    }
                    CombineClip(regionPath!, mode);
                }
                return;
            default:
                return;
        }
    }

    /// <summary>
    /// Registers a path for later disposal and records the peak number of tracked paths in the
    /// result.
    /// </summary>
    private SKPath Track(SKPath path)
    {
        _clipPaths.Add(path);
        _result.PeakTrackedPaths = Math.Max(_result.PeakTrackedPaths, _clipPaths.Count);
        return path;
    }

    /// <summary>
    /// Disposes and forgets every tracked path from index start to the end of the list.
    /// </summary>
    private void DisposeTrackedFrom(int start)
    {
        for (var index = start; index < _clipPaths.Count; index++)
        {
            _clipPaths[index].Dispose();
        }
        _clipPaths.RemoveRange(start, _clipPaths.Count - start);
    }

    /// <summary>
    /// Mark and sweep. Paths referenced by the current state or by any saved state are kept in
    /// their order, and the rest are disposed. The next threshold is twice the survivors, but never
    /// below 256; for example, 300 kept gives 600.
    /// </summary>
    private void CollectClipPaths()
    {
        var live = new HashSet<SKPath>(ReferenceEqualityComparer.Instance);
        MarkLive(_state, live);
        foreach (var entry in _stack)
        {
            MarkLive(entry.State, live);
        }

        var kept = 0;
        for (var index = 0; index < _clipPaths.Count; index++)
        {
            var path = _clipPaths[index];
            if (live.Contains(path))
            {
                _clipPaths[kept++] = path;
            }
            else
            {
                path.Dispose();
            }
        }
        _clipPaths.RemoveRange(kept, _clipPaths.Count - kept);
        _clipPathsGcThreshold = Math.Max(256, kept * 2);
    }

    /// <summary>
    /// Copies the path before transforming it, so the caller's path is never changed. The copy is
    /// tracked, and the transform is skipped when NeedsTransform says it is not needed.
    /// </summary>
    private SKPath ToDevice(SKPath path)
    {
        var device = Track(new SKPath(path));
        var matrix = WorldToDevice();
        if (NeedsTransform(in matrix))
        {
            device.Transform(matrix);
        }
        return device;
    }

    /// <summary>
    /// Represents an unbounded clip as a finite rectangle covering the inflated device frame.
    /// </summary>
    private SKPath FullDevicePath()
    {
        using var builder = new SKPathBuilder();
        builder.AddRect(_fullDevice, SKPathDirection.Clockwise);
        return Track(builder.Detach());
    }

    /// <summary>
    /// The own clip is what the records set. The effective clip is the own clip intersected with
    /// any container clip, and it is what reaches the canvas. If that intersection hits the
    /// complexity limits, the state is left unchanged.
    /// </summary>
    private void SetClip(SKPath? clip)
    {
        var effective = clip;
        var container = _state.ContainerClip();
        if (container is not null)
        {
            effective = clip is null ? container : Combine(clip, container, SKPathOp.Intersect);
            if (effective is null)
            {
                return;
            }
        }

        // The comparison is by reference, so any newly combined path counts as a change even when
        // it covers the same area.
        if (!ReferenceEquals(effective, _state.EffectiveClip()))
        {
            _boundaryChanged = true;
        }

        var state = _state;
        state.SetEffectiveClip(effective);
        state.SetOwnClip(clip);
        _state = state;
        // The sweep runs after the new state is stored, so the new paths are already marked live.
        if (_clipPaths.Count >= _clipPathsGcThreshold)
        {
            CollectClipPaths();
        }
    }

    /// <summary>
    /// Combines with an infinite region. Replace (0) and union (2) remove the clip. Intersect (1)
    /// leaves the clip unchanged. Other modes use the full-device rectangle.
    /// </summary>
    private void CombineInfiniteClip(int mode)
    {
        switch (mode)
        {
            case 0:
            case 2:
                SetClip(null);
                return;
            case 1:
                return;
            default:
                CombineClip(FullDevicePath(), mode);
                return;
        }
    }

    /// <summary>
    /// Combines the own clip with path by mode. For union, an absent clip stays absent, because an
    /// unclipped area already covers everything. For xor and both differences, an absent clip
    /// counts as the full-device rectangle.
    /// </summary>
    private void CombineClip(SKPath path, int mode)
    {
        var current = _state.OwnClip();
        SKPath? combined;
        switch (mode)
        {
            case 0:
                combined = path;
                break;
            case 1:
                combined = current is null ? path : Combine(current, path, SKPathOp.Intersect);
                break;
            case 2:
                if (current is null)
                {
                    return;
                }
                combined = Combine(current, path, SKPathOp.Union);
                break;
            case 3:
                combined = Combine(current ?? FullDevicePath(), path, SKPathOp.Xor);
                break;
            case 4:
                combined = Combine(current ?? FullDevicePath(), path, SKPathOp.Difference);
                break;
            case 5:
                // Mode 5 keeps the parts of the new path that lie outside the current clip, the
                // reverse of mode 4.
                combined = Combine(path, current ?? FullDevicePath(), SKPathOp.Difference);
                break;
            default:
                _result.Note($"clip-combine-mode:{mode}");
                return;
        }

        // A null result means the limits were hit or the operation failed, and the previous clip
        // stays.
        if (combined is null)
        {
            return;
        }
        SetClip(combined);
    }

    /// <summary>
    /// Refuses any operation whose combined input exceeds MaxClipPoints. Unless both paths are
    /// rectangles, it also refuses when the accumulated clip work would pass MaxClipWork.
    /// </summary>
    private SKPath? Combine(SKPath first, SKPath second, SKPathOp op)
    {
        var points = (long)first.PointCount + second.PointCount;
        if (points > _options.Limits.MaxClipPoints
            || (!first.IsRect || !second.IsRect) && _clipWork + points > _options.Limits.MaxClipWork)
        {
            _result.Note("clip-complexity");
            return null;
        }

        // Rectangle-on-rectangle intersection skips the path boolean and is not charged to clip
        // work. Example: (0,0,10,10) with (5,5,20,20) gives (5,5,10,10). Rectangles that do not
        // overlap give an empty path, which clips everything away.
        if (op == SKPathOp.Intersect && first.IsRect && second.IsRect)
        {
            var bounds = first.Bounds;
            bounds.Intersect(second.Bounds);
            using var builder = new SKPathBuilder();
            if (bounds.Width > 0 && bounds.Height > 0)
            {
                builder.AddRect(bounds, SKPathDirection.Clockwise);
            }
            return Track(builder.Detach());
        }

        _clipWork += points;
        var combined = first.Op(second, op);
        if (combined is null)
        {
            _result.Note("clip-op-failed");
            return null;
        }
        // The result's size is checked too, because a boolean operation can produce more points
        // than it was given.
        if (combined.PointCount > _options.Limits.MaxClipPoints)
        {
            combined.Dispose();
            _result.Note("clip-complexity");
            return null;
        }
        return Track(combined);
    }

    /// <summary>
    /// Turns a region tree into one device-space path. Null with infinite set means no bound. Null
    /// without it means failure, and the caller keeps the old clip.
    /// </summary>
    private SKPath? RegionToPath(PlusRegionNode node, out bool infinite)
    {
        infinite = false;
        switch (node.Type)
        {
            case 0x10000003:
                infinite = true;
                return null;
            case 0x10000002:
                return Track(new SKPath());
            case 0x10000000:
            {
                using var builder = new SKPathBuilder();
                builder.AddRect(node.Rect.Standardized, SKPathDirection.Clockwise);
                using var rect = builder.Detach();
                return ToDevice(rect);
            }
            case 0x10000001:
            {
                // Path leaves are charged to clip work before being copied into device space.
                var points = node.Path.PointCount;
                if (_clipWork + points > _options.Limits.MaxClipWork)
                {
                    _result.Note("clip-complexity");
                    return null;
                }
                _clipWork += points;
                return ToDevice(node.Path);
            }
        }

        // A failure in either child fails the whole region.
        var left = RegionToPath(node.Left, out var leftInfinite);
        if (left is null && !leftInfinite)
        {
            return null;
        }
        var right = RegionToPath(node.Right, out var rightInfinite);
        if (right is null && !rightInfinite)
        {
            return null;
        }

        switch (node.Type)
        {
            // Intersecting with an infinite side gives the other side, which may itself be
            // infinite. A union with an infinite side is infinite.
            case 1:
                if (leftInfinite)
                {
                    infinite = rightInfinite;
                    return right;
                }
                if (rightInfinite)
                {
                    return left;
                }
                break;
            case 2:
                if (leftInfinite | rightInfinite)
                {
                    infinite = true;
                    return null;
                }
                break;
        }

        // For xor and the two differences, an infinite side becomes the full-device rectangle so
        // the path boolean has two finite operands.
        left ??= FullDevicePath();
        right ??= FullDevicePath();
        switch (node.Type)
        {
            case 1:
                return Combine(left, right, SKPathOp.Intersect);
            case 2:
                return Combine(left, right, SKPathOp.Union);
            case 3:
                return Combine(left, right, SKPathOp.Xor);
            case 4:
                return Combine(left, right, SKPathOp.Difference);
            default:
                // Any node type not handled above subtracts left from right, the reverse of type
                // 4.
                return Combine(right, left, SKPathOp.Difference);
        }
    }

    /// <summary>
    /// Shifts the own clip by the offset mapped as a vector through the world-to-device matrix, so
    /// only the matrix's linear part applies. Non-finite input or output leaves the clip unchanged.
    /// </summary>
    private void OffsetClip(float dx, float dy)
    {
        var clip = _state.OwnClip();
        if (clip is null || !float.IsFinite(dx) || !float.IsFinite(dy))
        {
            return;
        }

        var matrix = WorldToDevice();
        var offset = matrix.MapVector(dx, dy);
        if (!float.IsFinite(offset.X) || !float.IsFinite(offset.Y))
        {
            return;
        }

        var moved = Track(new SKPath(clip));
        var translation = SKMatrix.CreateTranslation(offset.X, offset.Y);
        moved.Transform(translation);
        SetClip(moved);
    }

    /// <summary>
    /// Pushes the effective clip to the canvas, but only after SetClip has marked a change.
    /// </summary>
    private void ApplyClip()
    {
        if (!_boundaryChanged)
        {
            return;
        }

        // The previous clip level is restored first. Intersecting can only shrink the clip, so a
        // wider new clip needs a fresh level.
        if (_bypassSave >= 0)
        {
            _canvas.RestoreToCount(_bypassSave);
            _bypassSave = -1;
        }

        var clip = _state.EffectiveClip();
        if (clip is not null)
        {
            // Saving before SetMatrix lets the later restore bring back both the earlier matrix
            // and the earlier clip.
            _bypassSave = _canvas.Save();
            _canvas.SetMatrix(_surfaceMatrix);
            _canvas.ClipPath(clip, SKClipOperation.Intersect, true);
        }
        _boundaryChanged = false;
    }
}
