using System.Runtime.CompilerServices;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Tokenization.Scanner;
using UglyToad.PdfPig.Tokens;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// The document's default optional-content state (/OCProperties /D), registered once per PdfPig
/// document under its token scanner, which is what a page's content processor holds; marked
/// content under an /OC that is off at open draws nothing a reader sees.
/// </summary>
internal static class OptionalLayers
{
    private sealed record Layers(bool BaseOff, IReadOnlyList<DictionaryToken> On, IReadOnlyList<DictionaryToken> Off);

    private static readonly ConditionalWeakTable<IPdfTokenScanner, Layers> ByScanner = new();

    public static void Register(PdfDocument document)
    {
        var scanner = document.Structure.TokenScanner;
        var d = Resolve(scanner, Resolve(scanner, document.Structure.Catalog.CatalogDictionary.Data.GetValueOrDefault("OCProperties")) is DictionaryToken p
            ? p.Data.GetValueOrDefault("D") : null) as DictionaryToken;
        var layers = d is null
            ? new Layers(false, [], [])
            : new Layers(Resolve(scanner, d.Data.GetValueOrDefault("BaseState")) is NameToken { Data: "OFF" },
                Groups(scanner, d.Data.GetValueOrDefault("ON")), Groups(scanner, d.Data.GetValueOrDefault("OFF")));
        ByScanner.AddOrUpdate(scanner, layers);
    }

    /// <summary>
    /// Whether the optional content an /OC marker names is hidden: an optional content group off in
    /// the default state, or a membership dictionary whose policy (/P, AnyOn by default) its groups
    /// fail. A document never registered has everything on.
    /// </summary>
    public static bool IsOff(IPdfTokenScanner scanner, IToken? oc)
    {
        if (!ByScanner.TryGetValue(scanner, out var layers) || Resolve(scanner, oc) is not DictionaryToken dict)
            return false;
        if (Resolve(scanner, dict.Data.GetValueOrDefault("Type")) is NameToken { Data: "OCMD" })
        {
            var groups = Groups(scanner, dict.Data.GetValueOrDefault("OCGs"));
            // A membership dictionary with no groups has no effect on visibility.
            if (groups.Count == 0)
                return false;
            var on = groups.Select(g => !GroupOff(layers, g)).ToList();
            return (Resolve(scanner, dict.Data.GetValueOrDefault("P")) as NameToken)?.Data switch
            {
                "AllOn" => !on.All(x => x),
                "AnyOff" => on.All(x => x),
                "AllOff" => on.Any(x => x),
                _ => !on.Any(x => x),
            };
        }
        return GroupOff(layers, dict);
    }

    private static bool GroupOff(Layers layers, DictionaryToken group) =>
        layers.BaseOff ? !layers.On.Any(group.Equals) : layers.Off.Any(group.Equals);

    /// <summary>A group reference or an array of them, resolved to the group dictionaries.</summary>
    private static List<DictionaryToken> Groups(IPdfTokenScanner scanner, IToken? token) =>
        Resolve(scanner, token) switch
        {
            ArrayToken array => [.. array.Data.Select(t => Resolve(scanner, t)).OfType<DictionaryToken>()],
            DictionaryToken single => [single],
            _ => [],
        };

    private static IToken? Resolve(IPdfTokenScanner scanner, IToken? token) =>
        token is IndirectReferenceToken r ? scanner.Get(r.Data)?.Data : token;
}
