/*
 * Merges neighbouring text tokens that share a revision type and parent into one text token,
 * working down through every container under the root. FindRun picks each run and may let
 * bookmarks sit between its text tokens. MergeTextTokens builds the merged token, and
 * PlaceBookmarks puts the run's bookmarks before or after it. Each merge takes a new id from the
 * shared state and records the source tokens in its Provenance.
 */
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.Transforms;

/// <summary>
/// Aggregates sequential text runs sharing the same revision type and parent into single text tokens.
/// </summary>
internal class AggregationTransform
{
  #region Constructor

  /// <summary>
  /// Initializes a new instance of the <see cref="AggregationTransform"/> class.
  /// </summary>
  /// <param name="state">The root state containing our Provenance instance.</param>
  public AggregationTransform(ChangeListState state)
  {
    mState = state;
  }

  #endregion

  #region Public

  /// <summary>
  /// Executes the aggregation of runs on the root token.
  /// </summary>
  /// <param name="root">The root document token.</param>
  /// <returns>A newly assembled RootToken.</returns>
  public RootToken Run(RootToken root) =>
    root with {ChildTokens = AggregateChildren(root).AsImmutableList()};

  #endregion

  #region Helpers

  private IEnumerable<Token> AggregateChildren(ContainerToken container)
  {
    ImmutableList<Token> children = container.ChildTokens;
    Token current;

    for (int index = 0; index < children.Count; index++)
    {
      IReadOnlyList<Token> run = FindRun(children, index);
      if (run.Count > 1)
      {
        // For children [T1, B, T2, X], where X can't join T2, the run is [T1, B, T2]: T1 and T2
        // merge and B is placed around the result.
        foreach (var token in PlaceBookmarks(run, MergeTextTokens(run.OfType<TextToken>().ToList())))
          yield return token;

        // The loop's own increment steps past the last token of the run.
        index += (run.Count - 1);
      }
      else
      {
        Token child = children[index];
        // Containers that are not part of a run are rebuilt with their aggregated children; all
        // other tokens pass through unchanged.
        current = child is ContainerToken childContainer ? childContainer with {ChildTokens = AggregateChildren(childContainer).AsImmutableList()} : child;
        yield return current;
      }
    }
  }

  private static IEnumerable<Token> PlaceBookmarks(IReadOnlyList<Token> run, TextToken merged)
  {
    List<BookmarkToken> before = new();
    List<BookmarkToken> after = new();
    int length = 0;

    // Bookmarks within the first half of the merged text go before it, the rest after it.
    foreach (Token token in run)
    {
      if (token is TextToken text)                                   length += text.Text.Length;
      else if (token is BookmarkToken bookmark)
        (length * 2 <= merged.Text.Length ? before : after).Add(bookmark);
    }

    foreach (BookmarkToken bookmark in before) yield return bookmark;
    yield return merged;
    foreach (BookmarkToken bookmark in after) yield return bookmark;
  }

  private static IReadOnlyList<Token> FindRun(IReadOnlyList<Token> tokens, int start)
  {
    if (tokens[start] is not TextToken prime) return new[] {tokens[start]};

    List<Token> run = new() {prime};
    TextToken last        = prime;
    int joinCount    = 1;
    // This records the run position of the last joined text, so the run can be trimmed to drop
    // trailing bookmarks.
    int lastStrongIdx = 0;

    for (int i = start + 1; i < tokens.Count; i++)
    {
      Token token = tokens[i];
      if (token is BookmarkToken) { run.Add(token); continue; }
      if (token is not TextToken text || !CanJoin(last, text)) break;

      run.Add(text); last = text; joinCount++; lastStrongIdx = run.Count - 1;
    }

    // For [T1, B1, T2, B2, X], the run is cut to [T1, B1, T2] and B2 is left for later iterations.
    // If nothing joined, only the first token is returned.
    return joinCount > 1 ? run.GetRange(0, lastStrongIdx + 1) : new List<Token>{prime};
  }

  /// <summary>
  /// Revisions are compared by runtime type only, so two null revisions match.
  /// </summary>
  private static bool CanJoin(Token a, Token b) =>
    a.Revision?.GetType() == b.Revision?.GetType() &&
    a is TextToken t1 && b is TextToken t2 && t1.ParentId == t2.ParentId;

  private TextToken MergeTextTokens(IReadOnlyCollection<TextToken> tokens)
  {
    TokenId id   = mState.TokenIdManager.GetNextTokenId();
    mState.Provenance.Derive(id, tokens.ToList());

    string text = tokens.Select(static t => t.Text).StringConcat();
    IEnumerable<SimpleRegion> regions = tokens.Where(static t => t.Region != null)
      .SelectMany(static t => t.Region!);

    // The revision, parent and other properties come from the first token. Texts and non-null
    // regions are joined in order.
    return tokens.First() with
    {
      Id     = id,
      Text   = text,
      Region = regions.AsImmutableList(),
    };
  }

  #endregion

  #region Fields.Private

  private readonly ChangeListState mState;

  #endregion
}
