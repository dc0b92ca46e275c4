using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Models.Tokens;

namespace Lornetec.Docx.ChangeList.Provenance;

/// <summary>
/// Records, for each change-list <see cref="TokenId"/>, the sources in the original
/// documents that produced it, resolving transitively through derived tokens.
/// <para>
/// Keyed by <see cref="TokenId"/> only — never compared by content — so id-matching stays
/// strictly position-qualified and order-insensitive.
/// </para>
/// </summary>
internal sealed class TokenProvenance
{
    /// <summary>
    /// Only tokens with at least one source get an entry, because Add never stores an empty list;
    /// repeated calls for one id append in call order.
    /// </summary>
    private readonly Dictionary<TokenId, List<TokenSource>> _runs = new();
    private readonly Dictionary<TokenId, IReadOnlyList<Token>> _derived = new();
    private readonly Dictionary<TokenId, string> _paragraphMarks = new();
    /// <summary>
    /// Memo of Of per id, also written directly by PlaceContentless, so a placed side overrides any
    /// later resolution of that token.
    /// </summary>
    private readonly Dictionary<TokenId, IReadOnlyList<TokenSource>> _cache = new();

    /// <summary>Records the source runs of an original text/image/field/marker token.</summary>
    public void Runs(TokenId id, IEnumerable<Lornetec.Docx.Model.Content.Custom.IRunProvenance> contents)
    {
        Add(id, contents.SelectMany(c => c.RunIds)
            .Select(run => new TokenSource(TokenSourceKind.Run, run, TokenSourcePoint.None)));
    }

    /// <summary>Records the source list-label (numbering) revision of a numbering anchor token.</summary>
    /// <param name="anchorId">The numbering token's own id (the list label exists only on the first paragraph).</param>
    /// <param name="revisionParaId">The w14:paraId of the revision edit that produced that label.</param>
    public void NumberingAnchor(TokenId anchorId, string? revisionParaId)
    {
        if (revisionParaId is not null)
        {
            Add(anchorId, [new TokenSource(TokenSourceKind.Numbering, revisionParaId, TokenSourcePoint.None)]);
        }
    }

    /// <summary>
    /// Records the w14:paraId of the document-part revision edit that produced the paragraph mark of a
    /// paragraph-boundary <see cref="BreakToken"/> (a paragraph-level insert/delete/move revision), so a
    /// standalone empty paragraph hosting it stamps a REAL paraId instead of falling to the dense synthetic counter.
    /// </summary>
    public void Paragraph(TokenId paragraphTokenId, string? revisionParaId)
    {
        if (revisionParaId is not null)
        {
            _paragraphMarks[paragraphTokenId] = revisionParaId;
        }
    }

    /// <summary>Records a token whose source resolves transitively through <paramref name="from"/>.</summary>
    public void Derive(TokenId id, IReadOnlyList<Token> from) => _derived[id] = from;

    /// <summary>True while no source has been recorded (fast path — nothing to propagate, stamp, or place).</summary>
    public bool IsEmpty => _runs.Count == 0 && _paragraphMarks.Count == 0;

    /// <summary>
    /// The source runs a token transitively comes from, in document order. A <see cref="ContainerToken"/>
    /// aggregates its own sources and its children (so whole-paragraph placement works); a derived token uses its
    /// recorded origins; a list-label numbering token contributes its paragraph's sources.
    /// </summary>
    public IReadOnlyList<TokenSource> Of(Token token)
    {
        // A cached result wins even if Runs, Derive or Paragraph is called for the id afterwards,
        // so record every source before the first Of call.
        if (_cache.TryGetValue(token.Id, out var cached)) return cached;

        IEnumerable<TokenSource> sources;
        if (_derived.TryGetValue(token.Id, out var derivedFrom))
        {
            // A derived token ignores any runs recorded under its own id and takes its origins'
            // sources in the order the origins are listed.
            sources = derivedFrom.SelectMany(Of);
        }
        else
        {
            switch (token)
            {
                case NumberingToken numbering:
                    // A numbering token borrows its paragraph's runs, not its own; anchor
                    // revisions recorded with NumberingAnchor only surface when that anchor token
                    // is itself resolved.
                    sources = _runs.GetValueOrDefault(numbering.ParagraphTokenId) ?? Enumerable.Empty<TokenSource>();
                    break;
                case BreakToken b when b.BreakType == Models.Tokens.ChangeListBreakType.Paragraph:
                    // The mark is looked up by the parent's id, so Paragraph must be given the id
                    // of the paragraph containing the break, and a recorded mark replaces any runs
                    // on the break.
                    sources = _paragraphMarks.TryGetValue(token.ParentId, out var revParaId)
                        ? [new TokenSource(TokenSourceKind.ParagraphMark, revParaId, TokenSourcePoint.None)]
                        : _runs.GetValueOrDefault(token.Id) ?? Enumerable.Empty<TokenSource>();
                    break;
                case ContainerToken container:
                    // Own runs come first, then each child's in child order, so a paragraph's list
                    // follows document order.
                    sources = (_runs.GetValueOrDefault(token.Id) ?? Enumerable.Empty<TokenSource>())
                        .Concat(container.ChildTokens.SelectMany(Of));
                    break;
                default:
                    sources = _runs.GetValueOrDefault(token.Id) ?? Enumerable.Empty<TokenSource>();
                    break;
            }
        }

        // Record equality compares Kind, Id and Point, so the same run reached through two
        // children appears once, at its first position.
        var result = sources.Distinct().ToArray();
        _cache[token.Id] = result;
        return result;
    }

    /// <summary>
    /// Assigns a side to every source-less, non-container child of <paramref name="containers"/> (pure table
    /// structure): a token followed by sourced content adopts the first following source placed
    /// <see cref="TokenSourcePoint.Before"/> it; otherwise it adopts the last preceding source placed
    /// <see cref="TokenSourcePoint.After"/> it; with no sourced neighbour it stays without sources.
    /// </summary>
    public void PlaceContentless(IEnumerable<ContainerToken> containers)
    {
        foreach (var container in containers)
        {
            var children = container.ChildTokens;
            var childSources = children.Select(Of).ToArray();
            // Nearest following sourced side, walking backward from each child...
            var followingSourced = new IReadOnlyList<TokenSource>?[children.Count];
            IReadOnlyList<TokenSource>? latest = null;
            // Walking backward, followingSourced[i] holds the nearest sourced sibling after i, not
            // i itself. Example: sources at children 1 and 3 give followingSourced = [1, 3, 3,
            // null].
            for (var i = children.Count - 1; i >= 0; i--)
            {
                followingSourced[i] = latest;
                if (childSources[i].Count > 0) latest = childSources[i];
            }
            // ...and the nearest preceding one, walking forward.
            latest = null;
            for (var i = 0; i < children.Count; i++)
            {
                // Containers and already-sourced children keep their own sources; only empty
                // leaves get an adopted side.
                if (children[i] is not ContainerToken && childSources[i].Count == 0)
                {
                    // Following content takes priority, so a leading empty cell attaches Before
                    // the first source of the next sourced sibling; only a trailing one falls back
                    // to After the previous sibling's last source.
                    _cache[children[i].Id] = followingSourced[i] is { } next
                        ? [next[0] with { Point = TokenSourcePoint.Before }]
                        : latest is { } prior
                            ? [prior[^1] with { Point = TokenSourcePoint.After }]
                            : [];
                }
                // Updated after the check so latest is always strictly before child i.
                if (childSources[i].Count > 0) latest = childSources[i];
            }
        }
    }

    private void Add(TokenId id, IEnumerable<TokenSource> sources)
    {
        var list = sources.ToList();
        // Empty input leaves no key behind, which keeps IsEmpty true.
        if (list.Count == 0) return;
        if (!_runs.TryGetValue(id, out var existing)) _runs[id] = existing = [];
        existing.AddRange(list);
    }
}
