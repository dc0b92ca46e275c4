using System.Text.RegularExpressions;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Expands a stamp template against one output page.
/// </summary>
internal static partial class StampTokens
{
    /// <summary>
    /// Field separator marker inside an expanded stamp.
    /// </summary>
    public const string FieldGap = "\u0001";

    /// <summary>
    /// Matches {name} or {name:digits}; the digits set a zero-pad width, so {page:3} on page 7
    /// gives "007".
    /// </summary>
    [GeneratedRegex(@"\{(\w+)(?::(\d+))?\}", RegexOptions.CultureInvariant)]
    private static partial Regex TokenPattern();

    /// <param name="packOnly">
    /// When set, <c>{title}</c> expands to <see cref="FieldGap"/> instead of the entry's title.
    /// </param>
    public static string Expand(string template, OutputPage page, int total, bool packOnly = false)
    {
        return TokenPattern().Replace(template, m =>
        {
            // A pad width no longer than the value leaves the value unchanged.
            int pad = m.Groups[2].Success ? int.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture) : 0;
            AssemblyEntry? entry = page.Entry?.Entry;
            // Unknown token names stay as written. A missing page number, a document page of zero
            // or less, or a missing entry expands to an empty string.
            return m.Groups[1].Value switch
            {
                "page" => page.Number is int number ? number.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(pad, '0') : "",
                "total" => total.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(pad, '0'),
                "docPage" => page.DocPage > 0 ? page.DocPage.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(pad, '0') : "",
                "id" => page.Id ?? "",
                "label" => entry?.Label ?? "",
                "section" => page.Section ?? "",
                "legend" => entry?.Legend ?? "",
                "title" => packOnly ? FieldGap : entry?.Title ?? "",
                _ => m.Value,
            };
        });
    }
}
