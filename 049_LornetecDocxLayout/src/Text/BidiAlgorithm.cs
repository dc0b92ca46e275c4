using System.Collections.Generic;

namespace Lornetec.Docx.Layout.Text;

/// <summary>
/// Bidirectional algorithm (UAX#9): resolves embedding levels per paragraph,
/// and per line applies rule L1 resets and L2 reordering.
/// </summary>
internal static class BidiAlgorithm
{
    /// <summary>Resolve embedding levels for one paragraph's codepoints.</summary>
    /// <param name="classOverrides">
    /// Per-codepoint bidi classes used in place of the data table, indexed by
    /// the codepoint's index within this paragraph. When its length does not match
    /// <paramref name="codepoints"/> (or is empty) the span is ignored wholesale
    /// and the data table is used.
    /// </param>
    public static byte[] ResolveLevels(
        ReadOnlySpan<int> codepoints,
        sbyte paragraphLevel,
        ReadOnlySpan<BidiClass> classOverrides = default)
    {
        var classes = new BidiClass[codepoints.Length];
        // Overrides apply only when the lengths match and are nonzero. A mismatched span is never
        // partially applied.
        if (classOverrides.Length == codepoints.Length && codepoints.Length > 0)
        {
            classOverrides.CopyTo(classes);
        }
        else
        {
            for (var i = 0; i < codepoints.Length; i++)
            {
                classes[i] = BidiData.ClassOf(codepoints[i]);
            }
        }

        var state = new BidiResolutionState(classes, codepoints, paragraphLevel);
        state.Resolve();
        return state.Levels;
    }

    /// <summary>Resolve with preset classes, without codepoints or the data table.</summary>
    internal static byte[] ResolveLevelsFromClasses(
        ReadOnlySpan<BidiClass> classes,
        sbyte paragraphLevel)
    {
        // No codepoints are passed here, so resolution relies on the classes alone.
        var state = new BidiResolutionState(classes.ToArray(), default, paragraphLevel);
        state.Resolve();
        return state.Levels;
    }

    /// <summary>
    /// Set a line's composition sequence: L1 reset over the line's original
    /// classes, then rule L2 reversal. Returned entries index the original
    /// line positions in visual order and exclude characters removed by X9.
    /// </summary>
    public static int[] Reorder(
        ReadOnlySpan<byte> levels,
        ReadOnlySpan<BidiClass> originalClasses,
        sbyte paragraphLevel)
    {
        var count = levels.Length;
        var resolved = ApplyL1(levels, originalClasses, paragraphLevel);

        var maximum = (byte)0;
        // Starting at 255 means a line with no odd level runs no L2 pass. Because lowestOdd is
        // odd, and so at least 1, the byte loop never wraps below zero.
        var lowestOdd = (byte)255;
        for (var i = 0; i < count; i++)
        {
            var level = resolved[i];
            if (level > maximum)
            {
                maximum = level;
            }

            if ((level & 1) == 1 && level < lowestOdd)
            {
                lowestOdd = level;
            }
        }

        var order = new int[count];
        for (var i = 0; i < count; i++)
        {
            order[i] = i;
        }

        // L2: from the highest level down to the lowest odd level, reverse
        // every maximal contiguous run at or above that level.
        for (var level = maximum; level >= lowestOdd; level--)
        {
            var start = 0;
            while (start < count)
            {
                // Levels are looked up through order because the passes above have already
                // permuted the positions.
                if (resolved[order[start]] < level)
                {
                    start++;
                    continue;
                }

                var end = start;
                while (end < count && resolved[order[end]] >= level)
                {
                    end++;
                }

                Array.Reverse(order, start, end - start);
                start = end;
            }
        }

        // Removed characters keep their resolved levels for the L2 stretch
        // grouping above (a removed control inside an RTL run must not split
        // the run), but they are never composed — emit only composable
        // indices.
        var composable = new List<int>(count);
        foreach (var index in order)
        {
            // Without one class per index, every index is kept, because L is never removed by X9.
            var originalClass = originalClasses.Length == count
                ? originalClasses[index]
                : BidiClass.L;
            if (!BidiCategory.IsRemovedByX9(originalClass))
            {
                composable.Add(index);
            }
        }

        return [.. composable];
    }

    /// <summary>
    /// Rule L1 as a per-character pass over the original classes: segment and
    /// paragraph separators reset to the paragraph level, as does any run of
    /// whitespace and explicit/isolate controls that precedes a separator or
    /// ends the line, whatever the earlier passes resolved.
    /// </summary>
    public static byte[] ApplyL1(
        ReadOnlySpan<byte> levels,
        ReadOnlySpan<BidiClass> originalClasses,
        sbyte paragraphLevel)
    {
        var count = levels.Length;
        var resolved = new byte[count];
        levels.CopyTo(resolved);

        // Any positive paragraph level resets to 1, and zero or a negative level resets to 0.
        var paragraphByte = (byte)(paragraphLevel > 0 ? 1 : 0);
        // Without one class per level, L1 is skipped and the levels come back unchanged.
        if (originalClasses.Length != count)
        {
            return resolved;
        }

        // Whitespace run: contiguous whitespace, with X9-removed characters
        // (BN, explicit embedding/override marks) transparent inside the run.
        var runIsWhitespace = true;
        // The scan runs backward so one flag can say whether everything from i to the next
        // separator or the line end is resettable. The flag starts true for the line end.
        for (var i = count - 1; i >= 0; i--)
        {
            var original = originalClasses[i];
            // A separator restarts the run, so whitespace before a tab or paragraph separator also
            // resets.
            if (original is BidiClass.B or BidiClass.S)
            {
                resolved[i] = paragraphByte;
                runIsWhitespace = true;
                continue;
            }

            // Classes [R, WS, S, WS] at level 1 with paragraph level 0 become [1, 0, 0, 0].
            if (BidiCategory.IsL1Resettable(original))
            {
                if (runIsWhitespace)
                {
                    resolved[i] = paragraphByte;
                }

                continue;
            }

            runIsWhitespace = false;
        }

        return resolved;
    }
}
