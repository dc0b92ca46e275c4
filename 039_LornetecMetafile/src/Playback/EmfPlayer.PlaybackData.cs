/*
 * Holds the value types the EMF player uses during playback: a saved mapping state, parameter
 * bundles for text output and bit-block transfers, and a counter of overlapping integer ranges.
 * The text bundle is built from a parsed text record plus the current font. IntervalCoverage keeps
 * sorted boundaries whose segments carry overlap counts, and Add returns a running total.
 */
using Lornetec.Metafile.Abstractions;
using Lornetec.Metafile.Emf;
using Lornetec.Metafile.Model;
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

internal sealed partial class EmfPlayer : IDisposable
{
    private readonly partial record struct SavedMapping(
        int MapMode, uint Layout, int X, int VertRes, int HorzExt, int VertExt,
        SKMatrix Transform);

    /// <summary>
    /// Declared as a ref struct so it can hold the span fields below, which means it lives only on
    /// the stack and can't be boxed or stored in a class field.
    /// </summary>
    private readonly ref struct EmfTextPlaybackData
    {
        public SKPoint Reference { get; init; }

        public uint Options { get; init; }

        public bool HasRect { get; init; }

        public RectL Rect { get; init; }

        public int CharCount { get; init; }

        public bool IsUnicode { get; init; }

        public ReadOnlySpan<char> Text { get; init; }

        public ReadOnlySpan<byte> AnsiText { get; init; }

        public ReadOnlySpan<int> Dx { get; init; }

        public bool IsSymbolCharset { get; init; }

        public float EmWidth { get; init; }

        public float EmHeight { get; init; }

        /// <summary>
        /// Converts the integer reference point to an SKPoint and copies the other record fields.
        /// The symbol-charset flag comes from the font's charset, not from the record.
        /// </summary>
        public static EmfTextPlaybackData FromSource(EmfText source, GdiFont font)
        {
            return new EmfTextPlaybackData
            {
                Reference = new SKPoint(source.Reference.X, source.Reference.Y),
                Options = source.Options,
                HasRect = source.HasRect,
                Rect = source.Rect,
                CharCount = source.CharCount,
                IsUnicode = source.IsUnicode,
                Text = source.Text,
                AnsiText = source.AnsiText,
                Dx = source.Dx,
                IsSymbolCharset = font.Charset == MetafileCharset.Symbol,
            };
        }
    }

    /// <summary>
    /// Tracks how often half-open integer ranges overlap. The boundaries are kept sorted,
    /// each with the number of ranges covering the segment that starts there.
    /// </summary>
    private sealed class IntervalCoverage
    {
        /// <summary>
        /// Parallel to _counts and seeded with int.MinValue, so every value Split inserts has a
        /// segment before it to copy a count from. Reset keeps this sentinel.
        /// </summary>
        private readonly List<int> _bounds = [int.MinValue];
        private readonly List<int> _counts = [0];

        public long Total { get; private set; }

        public void Reset()
        {
            _bounds.RemoveRange(1, _bounds.Count - 1);
            _counts.RemoveRange(1, _counts.Count - 1);
            _counts[0] = 0;
            Total = 0;
        }

        /// <summary>
        /// Returns Total, the sum of every segment's count. Starting from empty, Add(0,10) gives 1.
        /// Add(5,15) then splits at 5, where the new segment inherits count 1 and Total becomes 2,
        /// and it counts the segments at 5 and 10 for a result of 4. If start is not below end, no
        /// segment is counted, though the splits still happen.
        /// </summary>
        public long Add(int start, int end)
        {
            Split(start);
            Split(end);

            for (var i = _bounds.BinarySearch(start); i < _bounds.Count && _bounds[i] < end; i++)
            {
                _counts[i]++;
                Total++;
            }

            return Total;
        }

        private void Split(int at)
        {
            var index = _bounds.BinarySearch(at);
            if (index >= 0)
            {
                return;
            }

            index = ~index;
            _bounds.Insert(index, at);
            // The new segment is cut from the one before it, so it takes that segment's count, and
            // Total grows by the same amount.
            _counts.Insert(index, _counts[index - 1]);
            Total += _counts[index - 1];
        }
    }

    private readonly ref struct BlitPlaybackData
    {
        public uint RasterOperation { get; init; }

        public int DestX { get; init; }

        public int DestY { get; init; }

        public int DestWidth { get; init; }

        public int DestHeight { get; init; }

        public int SourceX { get; init; }

        public int SourceY { get; init; }

        public int SourceWidth { get; init; }

        public int SourceHeight { get; init; }

        public EmfDib Dib { get; init; }

        public bool IsStretch { get; init; }

        public bool FlipHorizontal { get; init; }

        public bool FlipVertical { get; init; }

        public bool HasSourceTransform { get; init; }

        public uint ColorUsage { get; init; }

        public uint BlendFunction { get; init; }
    }
}
