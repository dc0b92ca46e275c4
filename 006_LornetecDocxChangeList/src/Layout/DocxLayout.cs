using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.PDFium;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;
using JetBrains.Annotations;
using Point = Lornetec.Docx.ChangeList.Models.Primitives.Point;
using Rectangle = Lornetec.Docx.ChangeList.Models.Primitives.Rectangle;

namespace Lornetec.Docx.ChangeList.Layout;

/// <summary>
/// Represents the results of a layout analysis from a tokenised PDF
/// </summary>
public sealed class DocxLayout
{
    /// <summary>
    /// Gets the number of pages in the analysed document.
    /// </summary>
    public int PageCount { get; }
    private readonly Dictionary<TokenId, ImmutableList<SimpleRegion>> _regions;

    /// <param name="regions">
    /// The regions for each item in the tokenised document.
    /// <para>
    /// This contains a map of token to a nonempty list of regions, each on a given page.
    /// </para>
    /// </param>
    /// <param name="pageCount">
    /// The number of pages in the document.
    /// </param>
    private DocxLayout(Dictionary<TokenId, ImmutableList<SimpleRegion>> regions, int pageCount)
    {
        _regions = regions;
        PageCount = pageCount;
    }

    /// <summary>
    /// Converts from tokenised PDF.
    /// </summary>
    /// <param name="pdf">The tokenised PDF to convert from</param>
    /// <param name="isValidColour">A predicate function to determine if a given colour is a valid box to scan. This allows designating which coloured boxes contribute to the layout analysis.</param>
    /// <param name="runContentColours">All the colours that are contained in a run contents.</param>
    /// <returns>The resulting <see cref="DocxLayout"/></returns>
    public static DocxLayout From(PDFiumDocument pdf, [InstantHandle] Predicate<Color> isValidColour, IEnumerable<Color> runContentColours)
    {
        Dictionary<TokenId, ImmutableList<SimpleRegion>> dict = ToDocxLayout(
            DocxRectangles(
                AdjustRectangles(
                    GetPDFiumRegions(pdf, isValidColour),
                    runContentColours)));

        // The page count comes from the PDF, not from the regions, so pages without any coloured
        // box are still counted.
        return new DocxLayout(dict, pdf.Pages.Count);
    }

    /// <summary>
    /// Create a one-page document layout.
    /// </summary>
    /// <param name="tokenIds">The token ids to use</param>
    /// <returns>The constructed <see cref="DocxLayout"/></returns>
    public static DocxLayout OnePage(IEnumerable<TokenId> tokenIds)
    {
        // The single rectangle spans the unit square on page index zero, standing in for the whole
        // page.
        Rectangle rectangle = new Rectangle(new Point(0.0, 0.0), new Point(1.0, 1.0));
        // One shared immutable list is reused for every token, which is possible only because it
        // cannot be changed.
        ImmutableList<SimpleRegion> regions = new[] { new SimpleRegion(0, new[] { rectangle }.AsImmutableList()) }.AsImmutableList();

        Dictionary<TokenId, ImmutableList<SimpleRegion>> dict = new Dictionary<TokenId, ImmutableList<SimpleRegion>>();
        foreach (TokenId colour in tokenIds)
        {
            // Duplicate ids simply overwrite the same entry; an empty sequence gives a layout with
            // no tokens but still one page.
            dict[colour] = regions;
        }

        return new DocxLayout(dict, 1);
    }

    /// <summary>
    /// Maps underlying tokenised PDF into a set of PDF regions.
    /// </summary>
    private static IDictionary<int, List<(TokenId, Lornetec.PDF.Common.Primitives.Rectangle)>> GetPDFiumRegions(PDFiumDocument pdf, Predicate<Color> isValidColour)
    {
        DefaultDictionary<int, List<(TokenId, Lornetec.PDF.Common.Primitives.Rectangle)>> regions = new();

        foreach (PDFiumDocument.Page page in pdf.Pages)
        {
            foreach (PDFiumDocument.Content.PathObject pathObjects in page.Content.PathObjects)
            {
                // A path is counted by its fill colour when it has one, otherwise by its stroke
                // colour; paths with neither are skipped.
                Color? colour = pathObjects.Path.Fill?.Color ?? pathObjects.Path.Stroke?.Color;
                if (colour is Color pathColour)
                {
                    if (isValidColour(pathColour))
                    {
                        // The colour itself is the token identity, so every validly coloured box
                        // maps to exactly one token.
                        TokenId tokenId = TokenId.From(pathColour);
                        // Only axis-aligned rectangular subpaths become regions; curves and
                        // rotated shapes on the same path are ignored.
                        foreach (Subpath subpath in pathObjects.Path.Subpaths.Where(p => p.IsAxisAlignedRectangle))
                        {
                            // The default dictionary creates the page list on first use, so pages
                            // with no matching boxes never appear as keys.
                            regions[page.PageIndex].Add((tokenId, subpath.Bounds));
                        }
                    }
                }
            }
        }

        return regions;
    }

    [Pure]
    private static IDictionary<int, List<(TokenId, Lornetec.PDF.Common.Primitives.Rectangle)>> AdjustRectangles(IDictionary<int, List<(TokenId, Lornetec.PDF.Common.Primitives.Rectangle)>> regions, [InstantHandle] IEnumerable<Color> sourceColours)
    {
        HashSet<Color> sc = sourceColours.ToHashSet();

        return regions
        .ToDictionary(
            kv => kv.Key,
            kv => kv.Value
            .SplitOnChange(p => sc.Contains(p.Item1.ToColour()))
            .SelectMany(
                group => !sc.Contains(group.First().Item1.ToColour())
                    ? group
                    : LineHeightAdjuster.AdjustRectangles(group)
            )
            .ToList()
        );
    }

    /// <summary>
    /// Maps PDF regions to docx regions.
    /// </summary>
    /// <remarks>
    /// Splits the regions into a matrix of colours to pages of regions.
    /// </remarks>
    private static IDictionary<TokenId, DefaultDictionary<int, List<Rectangle>>> DocxRectangles(IDictionary<int, List<(TokenId, Lornetec.PDF.Common.Primitives.Rectangle)>> regions)
    {
        DefaultDictionary<TokenId, DefaultDictionary<int, List<Rectangle>>> result = new();

        foreach ((int pageIndex, List<(TokenId, Lornetec.PDF.Common.Primitives.Rectangle)> pageRegions) in regions)
        {
            foreach ((TokenId tokenId, Lornetec.PDF.Common.Primitives.Rectangle rectangle) in pageRegions)
            {
                // Both levels are default dictionaries, so a token seen for the first time on a
                // page gets its page list created here.
                result[tokenId][pageIndex].Add(Rectangle.FromPdfPrimitive(rectangle));
            }
        }

        return result;
    }

    /// <summary>
    /// Maps layout data to docx layout.
    /// </summary>
    private static Dictionary<TokenId, ImmutableList<SimpleRegion>> ToDocxLayout(IDictionary<TokenId, DefaultDictionary<int, List<Rectangle>>> regions) => regions
    .ToDictionary(
        kv => kv.Key,
        kv => kv.Value.Select(g => new SimpleRegion(g.Key, g.Value.AsImmutableList())).AsImmutableList()
    );

    /// <summary>
    /// Gets the set of regions associated with a given token.
    /// </summary>
    /// <param name="id">The token to get the associated regions of.</param>
    /// <param name="regions">The set of regions associated with the token. Only set when returns true.</param>
    /// <returns>If true, the token had an associated set of regions. Otherwise false.</returns>
    public bool TryGetRegion(TokenId id, [NotNullWhen(true)] out ImmutableList<SimpleRegion>? regions)
    {
        if (_regions.TryGetValue(id, out ImmutableList<SimpleRegion>? r))
        {
            regions = r;
            return true;
        }

        regions = default;
        return false;
    }

    /// <summary>
    /// Gets the set of regions associated with a given token, or empty if missing.
    /// </summary>
    /// <param name="id">The token to get the associated regions of.</param>
    /// <returns>A set of regions associated with the token, or empty if missing.</returns>
    public ImmutableList<SimpleRegion> GetRegionOrDefault(TokenId id) => _regions.ValueOrDefault(id) ?? new ImmutableList<SimpleRegion>();

    /// <summary>
    /// Gets the set of regions associated with a given token.
    /// </summary>
    /// <param name="id">The token to get the associated regions of.</param>
    /// <returns>A map of page indexes to the set of regions on that page associated with the token, or empty if missing.</returns>
    /// <seealso cref="SimpleRegion"/>
    public Dictionary<int, ImmutableList<SimpleRegion>> GetRegionByPageIndex(TokenId id)
    {
        if (_regions.TryGetValue(id, out ImmutableList<SimpleRegion>? v) is false)
        {
            return new();
        }

        // Regions are already one per page, so each group here normally holds a single region.
        return v.GroupBy(r => r.PageIndex)
        .ToDictionary(g => g.Key, g => g.AsImmutableList());
    }
}
