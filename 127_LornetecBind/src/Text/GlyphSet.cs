using System.Globalization;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// <summary>
/// The glyph-identifier set codec over run strings of glyph ids. A run covers consecutive
/// ids in one frame in one op and is written `frame:op.start-end` (or `frame:op.index` for
/// a single id; an empty frame drops the `frame:` prefix). Encoding coalesces consecutive
/// ids; decoding expands the runs back into ids.
/// </summary>
public static class GlyphSet {
    /// <summary>
    /// Caps a decoded range's span, so one short run string cannot expand into an unbounded list.
    /// </summary>
    private const int MaxArithmetic = 100000;

    /// <summary>
    /// Coalesces consecutive glyph ids within a frame in one op into runs, in the input
    /// order: `["0:3.9-10","0:3.12","1:5.0"]` from
    /// `[("0",3,9),("0",3,10),("0",3,12),("1",5,0)]`. Empty frames render without the `frame:` prefix.
    /// </summary>
    public static IReadOnlyList<string> Encode(IReadOnlyList<GlyphId> glyphs) {
        var runs = new List<string>();
        var i = 0;
        while (i < glyphs.Count) {
            var first = glyphs[i];
            var j = i;
            // Only neighbouring input entries coalesce: out-of-order or repeated ids start a new
            // run, so indices 5 then 4 give two runs.
            while (j + 1 < glyphs.Count
                && glyphs[j + 1].Frame == first.Frame
                && glyphs[j + 1].Op == first.Op
                && glyphs[j + 1].Index == glyphs[j].Index + 1)
                j++;
            // Decoding maps a colon-less run back to the empty frame, so the round trip holds.
            var prefix = first.Frame.Length == 0 ? "" : first.Frame + ":";
            runs.Add(j == i
                ? FormattableString.Invariant($"{prefix}{first.Op}.{first.Index}")
                : FormattableString.Invariant($"{prefix}{first.Op}.{first.Index}-{glyphs[j].Index}"));
            i = j + 1;
        }
        return runs;
    }

    /// <summary>
    /// Decodes run strings to glyph ids in run order; `null` if any run is malformed, a
    /// range runs backwards, or a range spans more than 100000 ids.
    /// </summary>
    public static IReadOnlyList<GlyphId>? Decode(IEnumerable<string> runs) {
        var glyphs = new List<GlyphId>();
        foreach (var run in runs) {
            // The last colon splits, so a frame containing ':' stays whole; the op must parse as
            // digits and so holds none.
            var colon = run.LastIndexOf(':');
            string frame, rest;
            if (colon >= 0) {
                frame = run[..colon];
                rest = run[(colon + 1)..];
            } else {
                frame = "";
                rest = run;
            }
            var dot = rest.IndexOf('.', StringComparison.Ordinal);
            // NumberStyles.None rejects signs and whitespace, so a negative op or index makes the
            // whole decode null.
            if (dot < 0 || !int.TryParse(rest[..dot], NumberStyles.None, CultureInfo.InvariantCulture, out var op))
                return null;
            var range = rest[(dot + 1)..].Split('-');
            if (range.Length > 2 || !int.TryParse(range[0], NumberStyles.None, CultureInfo.InvariantCulture, out var start))
                return null;
            var end = start;
            if (range.Length == 2) {
                if (!int.TryParse(range[1], NumberStyles.None, CultureInfo.InvariantCulture, out end) || end < start
                    || (long)end - start > MaxArithmetic)
                    return null;
            }
            for (long k = start; k <= end; k++)
                glyphs.Add(new GlyphId(frame, op, (int)k));
        }
        return glyphs;
    }
}
