/*
 * Holds a fixed, case-insensitive map from a requested font family name to an ordered list of
 * fallback family names. SubstitutesFor reads the list for one family, or returns an empty list
 * when the family has no entry. Lists are not expanded through each other: a substitute that has
 * its own entry adds nothing to the list returned.
 */
using System;
using System.Collections.Generic;

// Metric-compatible typeface substitutes for families whose genuine face may be absent.
// Each family lists its substitutes in the order they are tried.
namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// OrdinalIgnoreCase folds case only, so full-width or native-script keys such as "ＭＳ 明朝" stay
/// separate from their Latin forms and need their own entries.
/// </summary>
internal static class FontSubstitutionTable
{
    // Families absent here have no substitutes.
    internal static readonly IReadOnlyDictionary<string, string[]> Table = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
    {
        ["Aptos"] = new[] { "Calibri", "Carlito" },
        ["Aptos Display"] = new[] { "Calibri Light", "Calibri", "Carlito" },

        ["Calibri Light"] = new[] { "Calibri", "Carlito" },
        ["Calibri"] = new[] { "Carlito" },

        ["Cambria"] = new[] { "Caladea" },

        ["Cambria Math"] = new[] { "STIX Two Math", "STIX Math" },

        ["Frutiger LT 45 Light"] = new[] { "Calibri Light", "Calibri", "Carlito" },
        ["Frutiger 45 Light"] = new[] { "Calibri Light", "Calibri", "Carlito" },

        ["Myriad Pro"] = new[] { "Segoe UI" },
        ["New York"] = new[] { "Times New Roman", "Liberation Serif" },
        ["Palatino"] = new[] { "Segoe UI Historic", "Segoe UI" },

        ["Arial Unicode MS"] = new[] { "MS Mincho", "MS Gothic", "SimSun", "IPAMincho", "IPAGothic" },
        ["MS Mincho"] = new[] { "IPAMincho" },
        ["MS PMincho"] = new[] { "IPAPMincho" },
        ["MS Gothic"] = new[] { "IPAGothic" },
        ["MS PGothic"] = new[] { "IPAPGothic" },
        ["ＭＳ 明朝"] = new[] { "MS Mincho", "IPAMincho" },
        ["ＭＳ Ｐ明朝"] = new[] { "MS PMincho", "IPAPMincho" },
        ["ＭＳ ゴシック"] = new[] { "MS Gothic", "IPAGothic" },
        ["ＭＳ Ｐゴシック"] = new[] { "MS PGothic", "IPAPGothic" },

        ["Helvetica"] = new[] { "Arial", "Liberation Sans" },
        ["Times"] = new[] { "Times New Roman", "Liberation Serif" },
        ["Courier"] = new[] { "Courier New", "Liberation Mono" },

        ["Arial Narrow"] = new[] { "Liberation Sans Narrow" },

        ["等线"] = new[] { "DengXian" },
        ["楷体"] = new[] { "KaiTi" },
        ["黑体"] = new[] { "SimHei" },
        ["仿宋"] = new[] { "FangSong" },
        ["微软雅黑"] = new[] { "Microsoft YaHei" },
        ["宋体"] = new[] { "SimSun" },
        ["新細明體"] = new[] { "PMingLiU", "MingLiU", "SimSun" },
        ["細明體"] = new[] { "MingLiU", "PMingLiU", "SimSun" },
        ["標楷體"] = new[] { "DFKai-SB" },
    };

    /// <summary>
    /// Returns the stored array itself, so callers must not cast it back and change it. For
    /// example, "calibri light" matches case-insensitively and yields ["Calibri", "Carlito"]. A
    /// null family throws from TryGetValue.
    /// </summary>
    internal static IReadOnlyList<string> SubstitutesFor(string family) =>
        Table.TryGetValue(family, out var substitutes) ? substitutes : Array.Empty<string>();
}
