/*
 * Holds two helpers for the EMF+ player: a graphics-state snapshot with its field-by-field
 * equality, deconstruction and default value, and a scanner that finds features playback cannot
 * reproduce exactly. Callers report object definitions to the scanner through Store and Forget,
 * and feed every record to Observe in document order. Observe tracks the current compositing mode,
 * a stack of saves and containers, and whether anything has been drawn yet. It adds feature names
 * to the set passed in at construction. To judge opacity, IsOpaque parses the stored brush or pen
 * again from the document's bytes.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.Numerics;
using System.Runtime.CompilerServices;
using SkiaSharp;
using Lornetec.Metafile.Emf;
using Lornetec.Metafile.EmfPlus;
using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;
using static Lornetec.Metafile.Playback.EmfPlusObjectReader;

namespace Lornetec.Metafile.Playback;

internal sealed partial class EmfPlusPlayer : IDisposable
{
    // Graphics-state snapshot, compared field by field.
    private readonly partial struct GraphicsStateSnapshot : IEquatable<GraphicsStateSnapshot>
    {
        /// <summary>
        /// Two snapshots are equal only when all ten values match, checked in the order Deconstruct
        /// lists them.
        /// </summary>
        public bool Equals(GraphicsStateSnapshot other) =>
            EqualityComparer<byte>.Default.Equals(regionState, other.regionState) && EqualityComparer<float>.Default.Equals(alpha, other.alpha) && EqualityComparer<SKMatrix>.Default.Equals(clipRegionMatrix, other.clipRegionMatrix) && EqualityComparer<SKPath?>.Default.Equals(clipPath, other.clipPath) && EqualityComparer<SKPath?>.Default.Equals(clipRegion, other.clipRegion) && EqualityComparer<bool>.Default.Equals(hasClip, other.hasClip) && EqualityComparer<byte>.Default.Equals(compositingMode, other.compositingMode) && EqualityComparer<byte>.Default.Equals(smoothingMode, other.smoothingMode) && EqualityComparer<SKMatrix>.Default.Equals(transform, other.transform) && EqualityComparer<SKPath?>.Default.Equals(layeredPath, other.layeredPath);

        /// <summary>
        /// Each value comes from its accessor method rather than a field, in the same order as the
        /// constructor arguments used for Default.
        /// </summary>
        public void Deconstruct(out byte regionState, out float alpha, out SKMatrix clipRegionMatrix, out SKPath? clipPath, out SKPath? clipRegion, out bool hasClip, out byte compositingMode, out byte smoothingMode, out SKMatrix transform, out SKPath? layeredPath)
        {
            regionState = RegionState();
            alpha = Alpha();
            clipRegionMatrix = ClipRegionMatrix();
            clipPath = ClipPath();
            clipRegion = ClipRegion();
            hasClip = HasClip();
            compositingMode = CompositingMode();
            smoothingMode = SmoothingMode();
            transform = Transform();
            layeredPath = LayeredPath();
        }

        static GraphicsStateSnapshot()
        {
            // Traced against Deconstruct's order: region state 1, alpha 1, identity clip-region
            // and world transforms, no clip path or clip region, hasClip false, compositing and
            // smoothing modes 0, and no layered path.
            Default = new GraphicsStateSnapshot(1, 1f, SKMatrix.Identity, null, null, false, 0, 0, SKMatrix.Identity, null);
        }
    }

    /// <summary>
    /// Walks the EMF+ records of a document and notes the features playback cannot reproduce
    /// exactly: a translucent clear after drawing, and source-copy compositing over earlier drawing
    /// with a brush or pen that is not opaque.
    /// </summary>
    private sealed class UnhandledFeatureScanner
    {
        /// <summary>
        /// Object ids of 64 or more are ignored by Store and Forget, and IsOpaque treats them as
        /// not opaque.
        /// </summary>
        private const int MaxObjects = 64;

        private MetafileDocument doc;
        private SortedSet<string> unhandled;
        /// <summary>
        /// A slot gives the object's record index, or the continued-object descriptor when its data
        /// spans several records. A null slot means the object is unknown, which IsOpaque treats as
        /// not opaque.
        /// </summary>
        private readonly (int RecordIndex, EmfPlusContinuedObject? Continued, EmfPlusObjectType Type)?[] objects;
        /// <summary>
        /// Set by every drawing record and by a Clear with non-zero alpha. Features are flagged
        /// only after this becomes true.
        /// </summary>
        private bool hasDrawn;
        /// <summary>
        /// Restored from the save stack on a matching Restore or EndContainer.
        /// </summary>
        private bool sourceCopy;
        /// <summary>
        /// Each entry remembers the compositing mode in force when it was pushed. The stack stops
        /// growing at MaxSaveDepth.
        /// </summary>
        private readonly List<(uint Id, bool IsContainer, bool SourceCopy)> saves;

        public UnhandledFeatureScanner(MetafileDocument doc, SortedSet<string> unhandled)
        {
            this.doc = doc;
            this.unhandled = unhandled;
            objects = new (int RecordIndex, EmfPlusContinuedObject? Continued, EmfPlusObjectType Type)?[MaxObjects];
            saves = new List<(uint Id, bool IsContainer, bool SourceCopy)>();
        }

        /// <summary>
        /// The slot is cleared so that a later brush or pen lookup cannot reach a stale object
        /// under this id.
        /// </summary>
        public void OnOtherObject(byte id, int recordIndex, EmfPlusContinuedObject? continued)
        {
            Forget(id);
        }

        public void OnInlineObject(byte id, ReadOnlySpan<byte> data)
        {
            Forget(id);
        }

        public void Store(byte id, EmfPlusObjectType type, int recordIndex, EmfPlusContinuedObject? continued)
        {
            if (id < MaxObjects)
                objects[id] = (recordIndex, continued, type);
        }

        public void Forget(byte id)
        {
            if (id < MaxObjects)
                objects[id] = null;
        }

        public void Observe(EmfPlusRecordType type, ushort flags, ReadOnlySpan<byte> data)
        {
            switch (type)
            {
                case EmfPlusRecordType.SetCompositingMode:
                    // The mode sits in the low byte of the flags: value 1 turns source copy on,
                    // and any other value turns it off.
                    sourceCopy = (flags & 0xFF) == 1;
                    return;

                case EmfPlusRecordType.Save:
                case EmfPlusRecordType.BeginContainer:
                case EmfPlusRecordType.BeginContainerNoParams:
                    // Past the depth limit, saves are not recorded, so their matching Restore
                    // finds nothing and leaves the mode as it is.
                    if (saves.Count < MetafileLimits.Default.MaxSaveDepth)
                    {
                        // In a BeginContainer payload, the id follows 32 bytes of destination and
                        // source rectangles. If the payload is too short, the id is read as 0.
                        int idOffset = type == EmfPlusRecordType.BeginContainer ? 32 : 0;
                        uint saveId = data.Length >= idOffset + 4 ? Le.U32(data, idOffset) : 0u;
                        saves.Add((saveId, type != EmfPlusRecordType.Save, sourceCopy));
                    }
                    return;

                case EmfPlusRecordType.Restore:
                case EmfPlusRecordType.EndContainer:
                {
                    uint id = Le.U32(data, 0);
                    bool container = type == EmfPlusRecordType.EndContainer;
                    // The search runs from the top for the newest entry with the same id and kind,
                    // so a Restore never matches a container. Everything from that entry upward is
                    // popped. Example: for stack [A save, B container, C save], a Restore of A
                    // restores A's mode and empties the stack. An unmatched id changes nothing.
                    int index = saves.FindLastIndex(s => s.Id == id && s.IsContainer == container);
                    if (index >= 0)
                    {
                        sourceCopy = saves[index].SourceCopy;
                        saves.RemoveRange(index, saves.Count - index);
                    }
                    return;
                }

                case EmfPlusRecordType.Clear:
                {
                    // Alpha is the top byte of the ARGB color. For 0x80FFFFFF, alpha is 128, which
                    // is flagged if anything was drawn before. A fully transparent clear does not
                    // count as drawing.
                    uint alpha = Le.U32(data, 0) >> 24;
                    if (alpha < 255u && hasDrawn)
                        unhandled.Add("Clear(after-drawing)");
                    hasDrawn |= alpha != 0u;
                    return;
                }

                case EmfPlusRecordType.DrawImage:
                case EmfPlusRecordType.DrawImagePoints:
                    // Images are flagged under source copy without any opacity check.
                    if (sourceCopy && hasDrawn)
                        unhandled.Add("SetCompositingMode(SourceCopy)");
                    hasDrawn = true;
                    return;

                // Drawing through a device context may follow, so it counts as drawing.
                case EmfPlusRecordType.GetDC:
                    hasDrawn = true;
                    return;

                case EmfPlusRecordType.FillRects:
                case EmfPlusRecordType.FillPolygon:
                case EmfPlusRecordType.FillEllipse:
                case EmfPlusRecordType.FillPie:
                case EmfPlusRecordType.FillRegion:
                case EmfPlusRecordType.FillPath:
                case EmfPlusRecordType.FillClosedCurve:
                case EmfPlusRecordType.DrawString:
                case EmfPlusRecordType.DrawDriverString:
                    if (sourceCopy && hasDrawn)
                    {
                        // The first payload uint is a brush id, or an ARGB color when flag bit
                        // 0x8000 is set. Short data yields uint.MaxValue: as an id it is out of
                        // range and so not opaque, but as a color its alpha is 255 and so opaque.
                        uint brush = data.Length >= 4 ? Le.U32(data, 0) : uint.MaxValue;
                        if (!IsOpaque((flags & 0x8000) != 0, brush))
                            unhandled.Add("SetCompositingMode(SourceCopy)");
                    }
                    hasDrawn = true;
                    return;

                case EmfPlusRecordType.DrawRects:
                case EmfPlusRecordType.DrawLines:
                case EmfPlusRecordType.DrawEllipse:
                case EmfPlusRecordType.DrawPie:
                case EmfPlusRecordType.DrawArc:
                case EmfPlusRecordType.DrawPath:
                case EmfPlusRecordType.DrawClosedCurve:
                case EmfPlusRecordType.DrawCurve:
                case EmfPlusRecordType.DrawBeziers:
                {
                    // DrawPath carries its pen id in the first payload uint. The other outline
                    // records carry it in the low byte of the flags. A pen is never a solid color
                    // here.
                    uint pen = type == EmfPlusRecordType.DrawPath
                        ? (data.Length >= 4 ? Le.U32(data, 0) : uint.MaxValue)
                        : (uint)(flags & 0xFF);
                    if (sourceCopy && hasDrawn && !IsOpaque(false, pen))
                        unhandled.Add("SetCompositingMode(SourceCopy)");
                    hasDrawn = true;
                    return;
                }

                default:
                    return;
            }
        }

        private bool IsOpaque(bool solidColor, uint value)
        {
            if (solidColor)
                return value >> 24 == 255u;

            if (value >= MaxObjects || objects[value] is not { } slot)
                return false;

            byte[]? buffer = null;
            ReadOnlySpan<byte> chunk;
            if (slot.Continued is { } continued)
            {
                // A continued object whose parts have not all arrived cannot be parsed, so it
                // counts as not opaque.
                if (!continued.Complete)
                    return false;
                buffer = new byte[(int)continued.TotalSize];
                // The buffer is sized to the object's total size, and the chunk is trimmed to the
                // byte count that assembly reports.
                chunk = buffer.AsSpan(0, doc.AssembleContinuedObject(in continued, buffer));
            }
            else
            {
                MetafileRecord record = doc.Records[slot.RecordIndex];
                chunk = new EmfPlusObjectRecord(PayloadOf(record, doc.Data.Span), record.Flags).Chunk;
            }

            if (slot.Type == EmfPlusObjectType.Pen)
            {
                // A pen's opacity is its brush's opacity, and a pen that fails to parse counts as
                // not opaque. The parsed paths are disposed because only the answer is kept.
                PlusPen? pen = EmfPlusObjectReader.ReadPen(chunk, MetafileLimits.Default, out _);
                bool opaque = pen != null && pen.Brush.IsOpaque;
                pen?.Brush.Boundary?.Dispose();
                pen?.CustomStart?.FillPath?.Dispose();
                pen?.CustomStart?.LinePath?.Dispose();
                pen?.CustomEnd?.FillPath?.Dispose();
                pen?.CustomEnd?.LinePath?.Dispose();
                return opaque;
            }

            // Any stored type other than a pen is read as a brush.
            PlusBrush? brushObject = EmfPlusObjectReader.ReadBrush(chunk, MetafileLimits.Default, out _);
            brushObject?.Boundary?.Dispose();
            return brushObject != null && brushObject.IsOpaque;
        }
    }

    private delegate string? HandlerDelegate(ReadOnlySpan<byte> obj, MetafileDocument doc);
}
