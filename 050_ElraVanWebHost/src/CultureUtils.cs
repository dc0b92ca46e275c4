/*
 * Maps each listed SupportedCulture value to the ELocale member of the same name, one case per
 * culture. Any value without a case here throws InvalidCaseException instead of falling back to a
 * default locale.
 */
using Lornetec.Culture;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace ElraVan.WebHost;

/// <summary>
/// Maps culture enum values (e.g. <see cref="SupportedCulture.EnUS"/>) to web host locale codes.
/// </summary>
internal static class CultureUtils
{
    public static ELocale ToLocale(this SupportedCulture culture)
    {
        // For example, SupportedCulture.FilPH maps to ELocale.FilPH. A value cast from an integer
        // outside the listed members reaches the discard arm and throws.
        return culture switch
        {
            SupportedCulture.EnUS => ELocale.EnUS,
            SupportedCulture.EnGB => ELocale.EnGB,
            SupportedCulture.CyGB => ELocale.CyGB,
            SupportedCulture.DaDK => ELocale.DaDK,
            SupportedCulture.DeDE => ELocale.DeDE,
            SupportedCulture.FrFR => ELocale.FrFR,
            SupportedCulture.ItIT => ELocale.ItIT,
            SupportedCulture.PlPL => ELocale.PlPL,
            SupportedCulture.FilPH => ELocale.FilPH,
            SupportedCulture.EsES => ELocale.EsES,
            SupportedCulture.JaJP => ELocale.JaJP,
            SupportedCulture.NlNL => ELocale.NlNL,
            SupportedCulture.PtBR => ELocale.PtBR,
            SupportedCulture.SvSE => ELocale.SvSE,
            _ => throw new InvalidCaseException(culture)
        };
    }
}
