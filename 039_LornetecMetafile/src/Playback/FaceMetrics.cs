/*
 * Reads per-typeface font metrics and caches them weakly by typeface, so an entry lasts only as
 * long as its SKTypeface. Compute prefers the Windows ascent, descent and average width from the
 * raw OS/2 table. Otherwise it measures an SKFont sized to the em, so the values stay in font
 * units. A separate cmap scan sets the symbol-encoding flag for both paths, and read errors other
 * than running out of memory lead to the fallback instead of being thrown.
 */
using System.Runtime.CompilerServices;
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

internal sealed class FaceMetrics
{
    private static readonly ConditionalWeakTable<SKTypeface, FaceMetrics> s_cache = [];

    public float UnitsPerEm
    {
        get;
        private init;
    } = 2048f;

    /// <summary>OS/2 usWinAscent, or the synthesized measurement-derived value.</summary>
    public float WinAscent
    {
        get;
        private init;
    }

    /// <summary>OS/2 usWinDescent (positive depth below the baseline), or synthesized.</summary>
    public float WinDescent
    {
        get;
        private init;
    }

    /// <summary>OS/2 xAvgCharWidth, or the <see cref="SKFont"/> average width when sane.</summary>
    public float AvgCharWidth
    {
        get;
        private init;
    }

    /// <summary>The face has a Windows symbol cmap subtable (platform 3, encoding 0).</summary>
    public bool IsSymbolEncoded
    {
        get;
        private init;
    }

    public static FaceMetrics Of(SKTypeface face)
    {
        return s_cache.GetValue(face, static p => Compute(p));
    }

    private static FaceMetrics Compute(SKTypeface face)
    {
        // A typeface reporting no positive units-per-em is treated as 2048 units.
        var emSize = face.UnitsPerEm > 0 ? face.UnitsPerEm : 2048;
        var isSymbolCmap = EncodesSymbolCmap(face);

        // OS/2 Windows ascent/descent; synthesized below when missing or implausible.
        try
        {
            var os2 = face.GetTableData(0x4F532F32u); // 'OS/2'
            // At least 78 bytes are needed to read up to index 77. Each value is a big-endian
            // 16-bit field, and the average width is cast to short so it keeps its sign.
            if (os2 != null && os2.Length >= 78)
            {
                var winAscent = (os2[74] << 8) | os2[75];
                var winDescent = (os2[76] << 8) | os2[77];
                var avgChar = (short)((os2[2] << 8) | os2[3]);
                // Both fields are unsigned, so this rejects a table only when both are zero.
                if (winAscent + winDescent > 0)
                {
                    return new FaceMetrics
                    {
                        UnitsPerEm = emSize,
                        WinAscent = winAscent,
                        WinDescent = winDescent,
                        AvgCharWidth = avgChar,
                        IsSymbolEncoded = isSymbolCmap,
                    };
                }
            }
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
        }

        // Synthesize from the font's own measurement.
        using var font = new SKFont(face, emSize);
        // Because the font size equals the em size, these metrics come out in font units, matching
        // the table path. A non-positive average width falls back to half the em.
        var m = font.Metrics;
        var answer = new FaceMetrics
        {
            UnitsPerEm = emSize,

            // FontMetrics.Ascent is negative; descent positive — usWinAscent is its negation.
            WinAscent = -m.Ascent,
            WinDescent = m.Descent,
            AvgCharWidth = m.AverageCharacterWidth > 0 ? m.AverageCharacterWidth : emSize / 2f,
            IsSymbolEncoded = isSymbolCmap,
        };

        return answer;
    }

    private static bool EncodesSymbolCmap(SKTypeface face)
    {
        try
        {
            var cmap = face.GetTableData(0x636D6170u); // 'cmap'

            if (cmap == null
                || cmap.Length < 4)
            {
                return false;
            }

            var numTables = (cmap[2] << 8) | cmap[3];
            // Encoding records start at offset 4 and are 8 bytes each, and the bound stops at a
            // truncated table. For example, with two records but only 12 bytes, record 1 would
            // need 16 bytes, so the loop ends before it.
            for (var i = 0; i < numTables && 4 + i * 8 + 4 <= cmap.Length; i++)
            {
                var offset = 4 + i * 8;
                var platformId = (cmap[offset] << 8) | cmap[offset + 1];
                var encodingId = (cmap[offset + 2] << 8) | cmap[offset + 3];
                if (platformId == 3 && encodingId == 0)
                {
                    return true;
                }
            }
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
        }

        // Reached when no platform-3 encoding-0 record is found or the table could not be read.
        return false;
    }
}
