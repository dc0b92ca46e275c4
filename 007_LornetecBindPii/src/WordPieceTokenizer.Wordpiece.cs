namespace Lornetec.Bind.Pii;

public sealed partial class WordPieceTokenizer
{
    /* Greedy longest-match-first WordPiece over one atom (a word of code points): the longest
     * vocabulary piece from the current code point is taken, later pieces with the ## prefix.
     * A word with any position no piece matches becomes a single [UNK] over the whole word. */
    private void Wordpiece(List<(string Lower, int Start, int End)> atom, List<WordPieceToken> tokens)
    {
        var pieces = new List<WordPieceToken>();
        int length = 0;
        foreach (var a in atom)
            length += a.Lower.Length;
        Span<char> scratch = length + 2 <= 256 ? stackalloc char[length + 2] : new char[length + 2];
        var text = new System.Text.StringBuilder(length);

        int start = 0;
        while (start < atom.Count)
        {
            int found = -1;
            int id = 0;
            for (int end = atom.Count; end > start; end--)
            {
                text.Clear();
                for (int k = start; k < end; k++)
                    text.Append(atom[k].Lower);
                var key = Candidate(scratch, text.ToString(), continuation: start > 0);
                if (_vocabLookup.TryGetValue(key, out id))
                {
                    found = end;
                    break;
                }
            }

            if (found < 0)
            {
                tokens.Add(new WordPieceToken(_unknown, atom[0].Start, atom[^1].End));
                return;
            }

            pieces.Add(new WordPieceToken(id, atom[start].Start, atom[found - 1].End, Continues: start > 0));
            start = found;
        }

        tokens.AddRange(pieces);
    }
}
