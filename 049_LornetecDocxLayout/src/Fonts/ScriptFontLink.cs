/*
 * Picks a family for a codepoint that the run font cannot show, by testing the codepoint against
 * one script range after another and returning on the first match. FamilyFor gives a single
 * family. StandInsFor gives a set of accepted families, and it covers fewer scripts: Georgian,
 * Gujarati, CJK and alphabetic presentation forms all yield an empty list there. Both methods
 * depend on the order of their checks, so a codepoint that passes an earlier test never reaches a
 * later one. The Telugu, Tamil and Georgian ranges are tested locally; every other script test is
 * a Ucd call.
 */
namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// The script family a run displays when its run font lacks the codepoint, held in the font
/// layer so the layout measurer and the rasterizer share one piece of presentation knowledge.
/// </summary>
internal static class ScriptFontLink
{
    /// <summary>
    /// These names are not the family FamilyFor returns for Telugu ("Gautami"); they are only the
    /// set StandInsFor reports.
    /// </summary>
    private static readonly string[] TeluguStandIns = new string[2] { "Noto Sans Telugu UI", "Lohit Telugu" };

    private static readonly string[] TamilStandIns = new string[2] { "Noto Sans Tamil UI", "Lohit Tamil" };

    /// <summary>
    /// The per-script family used for a codepoint the run font lacks, or null when none applies.
    /// </summary>
    public static string? FamilyFor(int codepoint)
    {
        // Tibetan is tested first, so a codepoint that also passed the CJK test would still get
        // the Tibetan family.
        if (Ucd.IsTibetan(codepoint))
        {
            return "Noto Sans Tibetan Regular";
        }
        // The CJK branch exists only when ConfigData.FangSongBuild is set; otherwise CJK
        // codepoints drop through and, unless a later test matches, end at null.
        if (ConfigData.FangSongBuild && Ucd.IsCjk(codepoint))
        {
            return ConfigData.Serif;
        }
        if (Ucd.IsBengali(codepoint))
        {
            return "Vrinda";
        }
        if (Ucd.IsEthiopic(codepoint))
        {
            return "Nyala";
        }
        if (Ucd.IsDevanagari(codepoint))
        {
            return "Mangal";
        }
        // Once a codepoint passes the Gujarati test, the method returns here either way: null
        // without FangSongBuild, ConfigData.Serif with it. No later script test is reached.
        if (Ucd.IsGujarati(codepoint))
        {
            if (!ConfigData.FangSongBuild)
            {
                return null;
            }
            return ConfigData.Serif;
        }
        if (Ucd.IsKannada(codepoint))
        {
            return "Nirmala UI";
        }
        if (Ucd.IsGurmukhi(codepoint))
        {
            return "Vani";
        }
        if (IsTelugu(codepoint))
        {
            return "Gautami";
        }
        if (IsTamil(codepoint))
        {
            return "Latha";
        }
        if (Ucd.IsKhmer(codepoint))
        {
            return "Leelawadee";
        }
        if (Ucd.IsMyanmar(codepoint))
        {
            return "Myanmar Text";
        }
        if (IsGeorgian(codepoint))
        {
            return "Sylfaen";
        }
        if (Ucd.IsAlphabeticPresentationForms(codepoint))
        {
            return ConfigData.Calibri;
        }
        // Null also covers Latin, Greek, Cyrillic and CJK when FangSongBuild is off.
        return null;
    }

    /// <summary>
    /// The stand-in families accepted for a codepoint the run font lacks; empty when none apply.
    /// The list is tested for membership, not as a preference order.
    /// </summary>
    public static IReadOnlyList<string> StandInsFor(int codepoint)
    {
        // For each script, a null list does not end the search: control falls through to the later
        // tests and, if none returns, reaches the empty array at the end.
        if (Ucd.IsTibetan(codepoint))
        {
            IReadOnlyList<string> readOnlyList = ScriptTable.Stand;
            if (readOnlyList != null)
            {
                return readOnlyList;
            }
        }
        if (Ucd.IsBengali(codepoint))
        {
            IReadOnlyList<string> readOnlyList2 = ScriptTable.BanglaStand;
            if (readOnlyList2 != null)
            {
                return readOnlyList2;
            }
        }
        if (Ucd.IsEthiopic(codepoint))
        {
            IReadOnlyList<string> windowsEthiopicUiSupport = ConfigData.WindowsEthiopicUiSupport;
            if (windowsEthiopicUiSupport != null)
            {
                return windowsEthiopicUiSupport;
            }
        }
        if (Ucd.IsDevanagari(codepoint))
        {
            IReadOnlyList<string> readOnlyList3 = ScriptTable.DeveStand;
            if (readOnlyList3 != null)
            {
                return readOnlyList3;
            }
        }
        if (Ucd.IsKannada(codepoint))
        {
            IReadOnlyList<string> windowsKannadaUiSupport = ConfigData.WindowsKannadaUiSupport;
            if (windowsKannadaUiSupport != null)
            {
                return windowsKannadaUiSupport;
            }
        }
        if (Ucd.IsGurmukhi(codepoint))
        {
            IReadOnlyList<string> windowsGurmukhiUiSupport = ConfigData.WindowsGurmukhiUiSupport;
            if (windowsGurmukhiUiSupport != null)
            {
                return windowsGurmukhiUiSupport;
            }
        }
        // The two local arrays are set once in their initializers, so a Telugu or Tamil codepoint
        // always returns its two names.
        if (IsTelugu(codepoint))
        {
            IReadOnlyList<string> teluguStandIns = TeluguStandIns;
            if (teluguStandIns != null)
            {
                return teluguStandIns;
            }
        }
        if (IsTamil(codepoint))
        {
            IReadOnlyList<string> tamilStandIns = TamilStandIns;
            if (tamilStandIns != null)
            {
                return tamilStandIns;
            }
        }
        if (Ucd.IsKhmer(codepoint))
        {
            IReadOnlyList<string> windowsKhmerUiSupport = ConfigData.WindowsKhmerUiSupport;
            if (windowsKhmerUiSupport != null)
            {
                return windowsKhmerUiSupport;
            }
        }
        if (Ucd.IsMyanmar(codepoint))
        {
            IReadOnlyList<string> windowsMyanmarUiSupport = ConfigData.WindowsMyanmarUiSupport;
            if (windowsMyanmarUiSupport != null)
            {
                return windowsMyanmarUiSupport;
            }
        }
        // Callers get an empty list rather than null, so a membership test on the result is false
        // and needs no null check.
        return Array.Empty<string>();
    }

    public static bool IsTelugu(int codepoint)
    {
        // 3072..3199 is U+0C00..U+0C7F; for example, 3093 (U+0C15) gives true.
        return codepoint >= 3072 && codepoint <= 3199;
    }

    public static bool IsTamil(int codepoint)
    {
        // 2944..3071 is U+0B80..U+0BFF, the range just below Telugu's.
        return codepoint >= 2944 && codepoint <= 3071;
    }

    /// <summary>
    /// The Georgian block (U+10A0..U+10FF) and the Georgian Supplement (U+2D00..U+2D2F).
    /// </summary>
    public static bool IsGeorgian(int codepoint)
    {
        return (codepoint >= 4256 && codepoint <= 4351) || (codepoint >= 11520 && codepoint <= 11567);
    }
}
