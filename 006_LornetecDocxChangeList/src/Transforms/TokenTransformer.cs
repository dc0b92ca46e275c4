using System.Linq;
using Lornetec.Docx.ChangeList.Layout;
using Lornetec.Docx.ChangeList.Models;
using Lornetec.Docx.ChangeList.Models.Tokens;

namespace Lornetec.Docx.ChangeList.Transforms;

/// <summary>
/// Transforms a layout-based token dictionary into a sequence-based token dictionary.
/// Token grouping optimizes for human-readable display as opposed to computational efficiency.
/// </summary>
internal class TokenTransformer
{
  /// <summary>
  /// These transforms are built once in the constructor and shared by every part that Run
  /// transforms.
  /// </summary>
  private readonly RegionAssignmentTransform RegionAssignmentTransform;
  private readonly AggregationTransform AggregationTransform;
  private readonly SplitByPageTransform SplitByPageTransform;

  /// <summary>
  /// Instantiates a new <see cref="TokenTransformer"/>.
  /// </summary>
  /// <param name="layout">The document layout.</param>
  /// <param name="numberingTokenId">The id of the number token that owns the target KeepWithTokens.</param>
  /// <param name="state">The <see cref="ChangeListState"/>.</param>
  public TokenTransformer(DocxLayout layout, TokenId numberingTokenId, ChangeListState state)
  {
    // Only region assignment gets the layout and numbering token id; aggregation and page
    // splitting get the shared state.
    RegionAssignmentTransform = new RegionAssignmentTransform(layout, numberingTokenId);
    AggregationTransform = new AggregationTransform(state);
    SplitByPageTransform = new SplitByPageTransform(state);
  }
  
  /// <summary>
  /// Runs the full suite of transformations on the provided <see cref="TokensByPart"/> object.
  /// </summary>
  /// <param name="tokensByPart">The tokens to transform.</param>
  /// <returns>The transformed tokens.</returns>
  public TokensByPart Run(TokensByPart tokensByPart)
  {
    // Builds a new TokensByPart rather than changing the input. Each header, footer, footnote and
    // endnote keeps its dictionary key, and an empty part dictionary yields an empty one.
    return new TokensByPart
    {
      MainDocTokens = TransformRootToken(tokensByPart.MainDocTokens),
      HeaderTokens = tokensByPart.HeaderTokens.ToDictionary(kv => kv.Key, kv => TransformRootTokenWithSplit(kv.Value)),
      FooterTokens = tokensByPart.FooterTokens.ToDictionary(kv => kv.Key, kv => TransformRootTokenWithSplit(kv.Value)),
      FootnoteTokens = tokensByPart.FootnoteTokens.ToDictionary(kv => kv.Key, kv => TransformRootToken(kv.Value)),
      EndnoteTokens = tokensByPart.EndnoteTokens.ToDictionary(kv => kv.Key, kv => TransformRootToken(kv.Value))
    };
  }

  private RootToken TransformRootToken(RootToken rootToken)
  {
    // Region assignment runs before aggregation, so grouping sees each token's region.
    var tokenWithRegion = RegionAssignmentTransform.Run(rootToken);
    return AggregationTransform.Run(tokenWithRegion);
  }

  private RootToken TransformRootTokenWithSplit(RootToken headerToken)
  {
    // Page splitting runs last, on tokens that already carry regions and are grouped; only header
    // and footer parts are split by page.
    var transformedHeaderToken = TransformRootToken(headerToken);
    return SplitByPageTransform.Run(transformedHeaderToken);
  }
}
