/*
 * Counts, for each canonical word across all pages, how often it sits in or beside a redacted span
 * versus how often it appears capitalised elsewhere, then admits tokens whose redacted share
 * reaches a threshold. Build fills the counts once from the pages and their span lists, and Admits
 * and AdmitsText only read them.
 */
using System.Runtime.CompilerServices;

namespace Lornetec.Bind.Text;

public static partial class EntityResolver
{
    /// <summary>
    /// Key joins the words with single spaces, and First and Surname read the first and last word,
    /// so Words must not be empty.
    /// </summary>
    private sealed record Person(string Id, string[] Words, int Support)
    {
        public string Key => string.Join(' ', Words);
        public string First => Words[0];
        public string Surname => Words[^1];
    }

    private sealed record Piece(int PageIndex, List<Token> Toks, bool Recovered = false, bool Strict = false);

    private sealed partial record Token;

    private sealed class RecallGate
    {
        /// <summary>
        /// Keyed by canonical word with ordinal comparison. Page counts occurrences in or next to a
        /// redaction, and In counts other capitalised occurrences whose line has no lowercase word
        /// from that point on.
        /// </summary>
        private readonly Dictionary<string, (int Page, int In)> miss = new(StringComparer.Ordinal);

        /// <summary>
        /// P and C are indexed together, so C[i] must hold the spans for page i.
        /// </summary>
        public static RecallGate Build(IReadOnlyList<SuggestPage> P, List<List<PiiSpan>> C)
        {
            var d = new RecallGate();

            for (int i = 0; i < P.Count; i++)
            {
                string t = P[i].Page.Text;

                var Joined = WordPattern.Matches(t)
                    .Select(m => ((m.Index, m.Index + m.Length), TrimWord(t, m.Index, m.Index + m.Length)))
                    // No letters means no candidate: a digit-initial token ("123
                    // Main St") has nothing to capitalise, so bumping its miss
                    // count measured nothing.
                    .Where(w => w.Item2.Item2 > w.Item2.Item1 && char.IsLetter(t[w.Item2.Item1]))
                    .Select(w => (Span: w.Item1, Ws: w.Item2, Text: t[w.Item2.Item1..w.Item2.Item2],
                        Redacted: C[i].Any(s => s.Start <= w.Item2.Item1 && w.Item2.Item1 < s.End)))
                    .ToList();

                // The offsets trap here: every loop below reads Joined[k+1], so an
                // adjacency check is what makes peeking through one safe.
                bool Adj(int a)
                    => a >= 0 && a + 1 < Joined.Count
                        && Joined[a].Ws.Item2 == Joined[a].Span.Item2
                        && Joined[a + 1].Ws.Item1 == Joined[a + 1].Span.Item1
                        && t.AsSpan(Joined[a].Span.Item2, Joined[a + 1].Span.Item1 - Joined[a].Span.Item2).IndexOf('\n') < 0;

                // True for the last word, or when a newline lies between word a and word a+1.
                bool Br(int a)
                    => a + 1 >= Joined.Count || t.AsSpan(Joined[a].Span.Item2, Joined[a + 1].Span.Item1 - Joined[a].Span.Item2).IndexOf('\n') >= 0;

                // Scans from word k itself to the end of its line, and returns true as soon as any
                // word matches LowerWord.
                bool Lower(int k)
                {
                    for (int j = k; j < Joined.Count; j++)
                    {
                        bool lb = SuggestionGrouper.LowerWord.IsMatch(Joined[j].Text);
                        if (lb) return true;
                        if (Br(j)) return false;
                    }
                    return false;
                }

                for (int k = 0; k < Joined.Count; k++)
                {
                    string Next = Canonical(Joined[k].Text);
                    // A word counts as blank if it is itself redacted, if the adjacent word before
                    // it is redacted or matches Title, or if the adjacent word after it is
                    // redacted.
                    var hereBlank = Joined[k].Redacted || ((Adj(k - 1) && (Joined[k - 1].Redacted || SuggestionGrouper.Title.IsMatch(Joined[k - 1].Text))) || (Adj(k) && Joined[k + 1].Redacted));
                    var pm = d.miss.GetValueOrDefault(Next);
                    if (hereBlank) pm.Page++;
                    else if (char.IsUpper(Joined[k].Text[0]) && !Lower(k)) pm.In++;
                    // The entry is stored even when neither count moved, leaving (0, 0), which
                    // Admits treats as unmarked.
                    d.miss[Next] = pm;
                }
            }

            return d;
        }

        /// <summary>
        /// Wraps bare text as a Word token, so the Evident threshold applies.
        /// </summary>
        public bool AdmitsText(string t) => Admits(new Token(0, 0, t, TokenKind.Word, false, false));

        public bool Admits(Token a)
        {
            var b = a.Text;
            if (a.Kind is not (TokenKind.Word or TokenKind.Role)) return false;
            // For example, Page 3 and In 1 give 0.75, which passes any threshold up to 0.75. A
            // zero total short-circuits before the division.
            var r = miss.TryGetValue(b, out var c) && c.Page + c.In > 0;
            // Evident fraction; a word marked nowhere is free to fire.
            return !r || (double)c.Page / (c.Page + c.In) >= (a.Kind == TokenKind.Role ? RoleEvident : Evident);
        }
    }

    private sealed partial record Roster(Dictionary<string, Person> People, Dictionary<(int, int), Person> Mentions, Dictionary<string, Person> Forms);
}
