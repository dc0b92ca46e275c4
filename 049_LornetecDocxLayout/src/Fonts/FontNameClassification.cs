/*
 * Classifies Windows font family names as East Asian by exact membership in two fixed sets,
 * compared ordinally and ignoring case, so "simsun" and "SimSun" both match. The Chinese/Japanese
 * set is tested alone or together with the Korean set, depending on which of the two methods a
 * caller uses.
 */
namespace Lornetec.Docx.Layout.Fonts;

internal static class FontNameClassification
{
    /// <summary>
    /// Simplified Chinese, Traditional Chinese and Japanese Windows font names.
    /// </summary>
    private static readonly HashSet<string> ChineseOrJapaneseFontNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "SimSun", "NSimSun", "SimHei", "FangSong", "KaiTi", "FangSong_GB2312", "KaiTi_GB2312",
        "Microsoft YaHei", "Microsoft YaHei UI", "DengXian", "DengXian Light",
        "MingLiU", "PMingLiU", "MingLiU_HKSCS", "DFKai-SB", "Microsoft JhengHei", "Microsoft JhengHei UI",
        "MS Mincho", "MS PMincho", "MS Gothic", "MS PGothic", "MS UI Gothic",
        "Meiryo", "Meiryo UI", "Yu Gothic", "Yu Gothic UI", "Yu Mincho", "HGSoeiKakugothicUB",
    };

    /// <summary>
    /// Korean Windows font names — not mixed into the Chinese/Japanese set.
    /// </summary>
    private static readonly HashSet<string> KoreanFontNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "Malgun Gothic", "Malgun Gothic Semilight", "Gulim", "GulimChe", "Dotum", "DotumChe",
        "Batang", "BatangChe", "Gungsuh", "GungsuhChe",
    };

    internal static bool IsChineseOrJapaneseFontName(string name)
    {
        // Only names in the Chinese/Japanese set match, so a Korean name such as "Gulim" gives
        // false here.
        return ChineseOrJapaneseFontNames.Contains(name);
    }

    internal static bool IsEastAsianFontName(string name)
    {
        // This test covers every name the narrower test accepts, and adds Korean names; "Batang"
        // gives true here but false there.
        return ChineseOrJapaneseFontNames.Contains(name) || KoreanFontNames.Contains(name);
    }
}
