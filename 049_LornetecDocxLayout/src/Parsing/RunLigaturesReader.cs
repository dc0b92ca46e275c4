/*
 * Finds a w14:ligatures child of a run properties element and turns its val attribute into
 * LigatureSets flags, keeping an absent element (null) apart from a present one with an empty
 * value (None).
 */
namespace Lornetec.Docx.Layout.Parsing;

using System.Linq;
using Lornetec.Docx.Layout.Model;
using DocumentFormat.OpenXml;

/// <summary>
/// Reads the optional <c>w14:ligatures</c> element from an <c>rPr</c> block.
/// The element is matched by local name and namespace, so this helper avoids
/// relying on SDK-generated element types.
/// </summary>
internal static class RunLigaturesReader
{
    private const string W14Ns = "http://schemas.microsoft.com/office/word/2010/wordml";

    internal static LigatureSets? ReadLigatures(OpenXmlElement properties)
    {
        var element = properties.ChildElements.FirstOrDefault(e =>
            e.LocalName == "ligatures" && e.NamespaceUri == W14Ns);

        if (element is null)
        {
            return null;
        }

        // A missing val attribute yields a default attribute whose Value is null, which the blank
        // check below turns into None.
        var text = element.GetAttributes()
            .FirstOrDefault(a => a.LocalName == "val" && a.NamespaceUri == W14Ns)
            .Value;

        if (string.IsNullOrWhiteSpace(text))
        {
            return LigatureSets.None;
        }

        // Matching is by case-insensitive substring, so "all" wins outright, and a combined value
        // such as "standardContextual" sets both Standard and Contextual below.
        if (Contains(text, "all"))
        {
            return LigatureSets.All;
        }

        var sets = LigatureSets.None;
        if (Contains(text, "standard")) sets |= LigatureSets.Standard;
        if (Contains(text, "contextual")) sets |= LigatureSets.Contextual;
        if (Contains(text, "historical")) sets |= LigatureSets.Historical;
        if (Contains(text, "discretional")) sets |= LigatureSets.Discretional;

        return sets;
    }

    private static bool Contains(string value, string token) =>
        value.Contains(token, System.StringComparison.OrdinalIgnoreCase);
}
