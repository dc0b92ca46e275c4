/*
 * Finds name mentions in token chunks and labels each with a concept key. Scan first looks for the
 * longest run of candidate words found in the phrase table. It emits that run as an anchored match
 * keyed by its alias-resolved entity, records where it occurred, and recurses into the tokens
 * before and after it. A chunk with no known phrase becomes a firm span or, if it passes the
 * person-name check, a pending mention. ResolvePending later keys each pending mention by an alias
 * lookup, a single candidate, the nearest ranked occurrence, or a surname or form fallback.
 */
namespace Lornetec.Bind.Text;

public static partial class EntityResolver
{
    private sealed partial record Aliases
    {
        /// <summary>Follows the alias chain of an entity to the entity that stands for its class.</summary>
        public Entity Resolve(Entity entity)
        {
            // Recursion stops at the first entity with no entry in Same, so a chain A→B→C returns
            // C, and an entity that was never aliased comes back unchanged.
            if (!Same.TryGetValue(entity.Key(), out var target))
            {
                return entity;
            }

            return Resolve(target);
        }
    }

    /// <summary>Collects name mentions page by page and assigns each one the key of the concept it refers to.</summary>
    private sealed partial class MentionCollector
    {
        private IReadOnlyList<SuggestPage> _pages;
        private ResolverOptions _options;
        private List<Entity> _entities;
        private Dictionary<string, Entity> _phrases;
        private Aliases _aliases;
        /// <summary>
        /// Every labelled span in emission order: the chunk, its key, and true for phrase or firm
        /// matches or false for keys assigned to pending spans.
        /// </summary>
        private readonly List<(Chunk, string, bool)> _emitted;
        /// <summary>
        /// Person-like spans that matched no known phrase; only Scan adds to this list and only
        /// ResolvePending reads it.
        /// </summary>
        private readonly List<Chunk> _pending;
        /// <summary>
        /// For each resolved key, the page index and first-token start offset of every phrase match
        /// recorded by Scan.
        /// </summary>
        private readonly Dictionary<string, List<(int, int)>> _anchors;

        public MentionCollector(IReadOnlyList<SuggestPage> pages, ResolverOptions options, List<Entity> entities, Dictionary<string, Entity> phrases, Aliases aliases)
        {
            _pages = pages;
            _options = options;
            _entities = entities;
            _phrases = phrases;
            _aliases = aliases;
            _emitted = new List<(Chunk, string, bool)>();
            _pending = new List<Chunk>();
            _anchors = new Dictionary<string, List<(int, int)>>(StringComparer.Ordinal);
        }

        public void Scan(Chunk chunk, bool nested)
        {
            var scope = new SplitScope();
            scope.Owner = this;
            scope.Tokens = chunk.Tokens();
            var words = Enumerable.Range(0, scope.Tokens.Count).Where(scope.IsCandidate).ToList();
            if (words.Count == 0)
            {
                return;
            }
            // The flag only ever turns on here, and the recursive calls below always pass true, so
            // Strict is false for every call except a top-level scan of a chunk that is not itself
            // nested.
            nested |= chunk.IsNested();
            var text = _pages[chunk.PageIndex()].Page.Text;
            var firm = EntityResolver.LooksLikeFirm(text, scope.Tokens);
            if (FindLongestKnown(scope.Tokens, words, firm) is { } found)
            {
                var (entity, from, to) = found;
                var resolved = _aliases.Resolve(entity);
                int start;
                // Widen the match leftward over adjacent title and particle tokens so they belong
                // to the emitted span instead of being rescanned in the part before it.
                for (start = words[from]; start > 0 && scope.Tokens[start - 1].Kind() is TokenKind.Title or TokenKind.Particle; start--) ;
                var end = words[to];
                var match = chunk.Clone();
                match.SetTokens(scope.Tokens.Slice(start, end + 1 - start));
                Emit(match, resolved.Key(), true);
                // TryAdd creates the list on the first match of a key, and later matches of the
                // same key append to it.
                _anchors.TryAdd(resolved.Key(), new List<(int, int)>());
                _anchors[resolved.Key()].Add((chunk.PageIndex(), scope.Tokens[start].Start()));
                var before = chunk.Clone();
                before.SetTokens(scope.Tokens.Slice(0, start));
                // The two rescans exclude the match, which spans at least two words, so each
                // recursion works on a strictly shorter slice and one chunk can yield several
                // matches.
                Scan(before, true);
                var after = chunk.Clone();
                after.SetTokens(scope.Tokens.Slice(end + 1, scope.Tokens.Count - (end + 1)));
                Scan(after, true);
                return;
            }
            var joined = string.Join(' ', words.Select(scope.WordAt));
            if (firm)
            {
                var span = chunk.Clone();
                // If the last token is of kind Firm, the span runs to the end of the chunk;
                // otherwise it stops after the last candidate word.
                span.SetTokens(scope.Tokens.Slice(words[0], (scope.Tokens[^1].Kind() == TokenKind.Firm ? scope.Tokens.Count : words[^1] + 1) - words[0]));
                Emit(span, "firm:" + joined, true);
                return;
            }
            scope.Strict = !nested;
            var predicate = EntityResolver.SpanPredicate(scope.Tokens, scope.Matches);
            var first = scope.Tokens.FindIndex(predicate);
            if (first < 0)
            {
                return;
            }
            var last = scope.Tokens.FindLastIndex(predicate);
            // Same leftward widening as for phrase matches, so a leading title stays part of the
            // name span.
            for (; first > 0 && scope.Tokens[first - 1].Kind() is TokenKind.Title or TokenKind.Particle; first--) ;
            var name = scope.Tokens.Slice(first, last + 1 - first);
            // The check reads the raw page text from the first token's start to the last token's
            // end, so any spacing and punctuation between the tokens are included.
            if (PersonNames.IsName(text.AsSpan(name[0].Start(), name[^1].End() - name[0].Start())))
            {
                var pending = chunk.Clone();
                pending.SetTokens(name);
                _pending.Add(pending);
            }
        }

        private (Entity, int, int)? FindLongestKnown(List<Token> tokens, List<int> words, bool firm)
        {
            var scope = new LookupScope();
            scope.Tokens = tokens;
            (Entity, int, int)? best = null;
            for (var f = 0; f < words.Count; f++)
            {
                // g starts at f+1, so only phrases of two or more words are tried; with firm the
                // bound excludes the last word, e.g. with three words only the phrase of words 0
                // and 1 is looked up.
                var g = f + 1;
                while (g < (firm ? words.Count - 1 : words.Count))
                {
                    // A strict greater-than means that among equally long matches the one with the
                    // earliest start is kept.
                    if (_phrases.TryGetValue(string.Join(' ', words.Slice(f, g + 1 - f).Select(scope.WordAt)), out var entity) && (best is not { } current || g - f > current.Item3 - current.Item2))
                    {
                        best = (entity, f, g);
                    }
                    g++;
                }
            }
            return best;
        }

        private void Emit(Chunk chunk, string key, bool anchored)
        {
            _emitted.Add((chunk, key, anchored));
        }

        private void ResolvePending()
        {
            foreach (var chunk in _pending)
            {
                var scope = new FallbackScope();
                var tokens = chunk.Tokens();
                scope.Words = tokens.Where(EntityResolver.IsWord).Select(Lambdas.Instance.WordText).ToArray();
                // The first character of the first name-part token among the leading tokens, or
                // null when there is none.
                scope.Initial = tokens.TakeWhile(Lambdas.Instance.IsLeading).FirstOrDefault(Lambdas.Instance.IsNamePart)?.Value()[0];
                scope.Titled = tokens[0].Kind() == TokenKind.Title;
                // A single word is matched by surname and longer spans by full form; candidates
                // are then resolved through aliases and deduplicated, so aliases of the same class
                // count once.
                var candidates = (scope.Words.Length == 1 ? _entities.Where(scope.MatchesSurname).ToList() : _entities.Where(scope.MatchesForm).ToList())
                    .Select(_aliases.Resolve)
                    .Distinct().ToList();
                // The per-span Mentions lookup wins; Forms is consulted only when there are no
                // candidates at all.
                var anchored = _aliases.Mentions.GetValueOrDefault(EntityResolver.SpanKey(chunk.PageIndex(), tokens))
                        ?? (candidates.Count == 0 ? _aliases.Forms.GetValueOrDefault(string.Join(' ', scope.Words)) : null);
                // Choice order: alias-anchored entity, then a single candidate, then the nearest
                // occurrence; with none of these, a single word shared by several person
                // candidates gives "surname:" plus the word, and anything else, including zero
                // candidates, gives "form:" plus the joined words.
                var key = anchored is not null ? _aliases.Resolve(anchored).Key()
                        : candidates.Count == 1 ? candidates[0].Key()
                        : PickNearest(candidates, chunk)?.Key()
                            ?? (candidates.Count > 1 && scope.Words.Length == 1 && candidates.All(scope.IsPerson)
                                ? "surname:" + scope.Words[0]
                                : "form:" + string.Join(' ', scope.Words));
                Emit(chunk, key, false);
            }
        }

        private Entity? PickNearest(List<Entity> candidates, Chunk chunk)
        {
            var scope = new RankScope();
            scope.Owner = this;
            scope.Chunk = chunk;
            scope.Document = _pages[scope.Chunk.PageIndex()].Document;
            scope.Start = scope.Chunk.Tokens()[0].Start();
            // Each candidate contributes occurrences relative to this chunk's document and start
            // offset; after the multi-key sort, ending with an ordinal name tie-break, the entity
            // of the first occurrence wins, and null is returned when there are no occurrences.
            return candidates.SelectMany(scope.Occurrences)
                .OrderBy(Lambdas.Instance.ByPrimary)
                .ThenBy(Lambdas.Instance.BySecondary)
                .ThenBy(Lambdas.Instance.ByFlag)
                .ThenByDescending(Lambdas.Instance.ByWeight)
                .ThenBy(Lambdas.Instance.ByName, StringComparer.Ordinal)
                .Select(Lambdas.Instance.EntityOf)
                .FirstOrDefault();
        }
    }
}
