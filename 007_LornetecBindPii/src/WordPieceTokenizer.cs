using System.Buffers;
using System.Globalization;
using System.Text;
using Lornetec.Bind.Text;

namespace Lornetec.Bind.Pii;

/// <summary>
/// WordPiece subword tokenizer for BERT-style models, operating on code points, so astral
/// characters (emoji) work. Pre-tokenisation mirrors BERT's basic tokenizer (letters
/// and numbers, per-code-point CJK separation — no per-cluster preprocessing).
/// </summary>
public sealed partial class WordPieceTokenizer
{
    private readonly Dictionary<string, int> _vocab;
    private readonly Dictionary<string, int>.AlternateLookup<ReadOnlySpan<char>> _vocabLookup;

    private readonly int _unknown;
    private readonly int _cls;
    private readonly int _sep;
    private readonly int _pad;

    public WordPieceTokenizer(IEnumerable<string> vocabLines)
    {
        /* token -> id, the id being the line number of its first appearance */
        _vocab = new(StringComparer.Ordinal);
        int id = 0;
        foreach (var token in vocabLines)
            _vocab.TryAdd(token, id++);
        // Span-keyed lookup, so pieces built in scratch buffers can be looked up without
        // allocating strings.
        _vocabLookup = _vocab.GetAlternateLookup<ReadOnlySpan<char>>();

        /* well-known ids */
        _unknown = _vocab["[UNK]"];
        // Each special-token lookup, like [UNK] above, throws KeyNotFoundException if the
        // vocabulary lacks it, so a bad vocab file fails at construction.
        _cls = _vocab["[CLS]"];
        _sep = _vocab["[SEP]"];
        _pad = _vocab["[PAD]"];
    }

    /// <summary>Builds a tokenizer from a newline-delimited, UTF-8 <c>vocab.txt</c>.</summary>
    public static WordPieceTokenizer FromFile(string vocabPath)
        => new(File.ReadLines(path: vocabPath));

    public int Unknown => _unknown;
    public int Cls => _cls;
    public int Sep => _sep;
    public int Pad => _pad;

    /* Segments text into lowercase, accent-stripped basic-tokeniser atoms: runs of code
     * points, with every punctuation or CJK code point its own atom. Whitespace breaks
     * atoms; controls, format characters and unassigned code points are dropped outright,
     * which covers BERT's clean + handle-chinese-chars normalisation. */
    public IReadOnlyList<WordPieceToken> Tokenize(string text)
    {

        List<WordPieceToken> tokens = [];
        List<(string Lower, int Start, int End)> atom = new();
        int i = 0;

        while (i < text.Length)
        {
            // A lone surrogate decodes as InvalidData with one char consumed, so the loop still
            // advances.
            var status = Rune.DecodeFromUtf16(text.AsSpan(start: i), result: out var rune, charsConsumed: out var len);
            // Start and End are UTF-16 offsets into the original text, so pieces map back to the
            // source even when lowercasing changes length; an emoji spans two chars.
            int start = i;
            i += len;
            int end = i;

            if (status != OperationStatus.Done || IsAtomBreak(rune))
                continue;

            else if (IsBasicWhitespace(c: rune))
            {
                FlushAtom(atom, tokens);
                continue;
            }

            var lower = StripAccents(rune);

            /* A code point that is only a non-spacing mark strips to nothing and is dropped;
             * it does not split the word around it. */
            if (lower.Length == 0)
                continue;

            // Classifies the original rune, not its stripped form.
            if (IsPunctuation(rune) || IsChineseCharacter(rune))
            {
                FlushAtom(atom, tokens);
                atom.Add((lower, start, end));
                FlushAtom(atom, tokens);
            }
            else
                atom.Add((lower, start, end));
        }

        // Flushes the trailing word; empty or whitespace-only text returns an empty list.
        FlushAtom(atom, tokens);
        return tokens;
    }

    /* Builds the lookup key for a piece: continuation pieces get the ## prefix, written
     * into scratch so no string is allocated. */
    private static ReadOnlySpan<char> Candidate(Span<char> scratch, 
        ReadOnlySpan<char> piece,
        bool continuation)
    {
        // The caller must supply scratch of at least piece.Length + 2 chars; it is untouched here.
        if (!continuation)
            return piece;
        
        scratch[0] = '#';
        scratch[1] = '#';
        piece.CopyTo(
            destination: scratch.Slice(start: 2));
        
        return scratch.Slice(0, piece.Length + 2);
    }

    /* NFD then invariant lowercase, dropping the non-spacing marks NFD leaves behind. */
    private static string StripAccents(Rune c)
    {
        var formD = Nfd.Of(text: c.ToString());
        StringBuilder nonAccent = new(formD.Length);
        foreach (var r in formD.EnumerateRunes())
            if (Rune.GetUnicodeCategory(r) != UnicodeCategory.NonSpacingMark)
                nonAccent.Append(Rune.ToLowerInvariant(value: r).ToString());

        return nonAccent.ToString();
    }

    private static bool IsBasicWhitespace(Rune c)
    {
        int v = c.Value;
        return v == ' ' || v == '\t' || v == '\n' || v == '\r' || Rune.IsWhiteSpace(c);
    }

    // NUL and U+FFFD, and every Cc/Cf/Cs/Co/Cn code point except tab, newline and
    // carriage return, are dropped outright.
    private static bool IsAtomBreak(Rune c)
    {
        int V = c.Value;
        if (V == 0 || V == '\uFFFD')
            return true;
        if (V == '\t' || V == '\n' || V == '\r')
            return false;
        UnicodeCategory cat = Rune.GetUnicodeCategory(c);
        return cat is UnicodeCategory.Control or
            UnicodeCategory.Format or
            UnicodeCategory.Surrogate or
            UnicodeCategory.PrivateUse or
            UnicodeCategory.OtherNotAssigned;
    }

    // ASCII punctuation and symbol ranges plus Unicode P*.
    private static bool IsPunctuation(Rune c)
    {
        int V = c.Value;
        bool a;
        // Catches ASCII symbols such as $, +, <, ^ and |, which are not in Unicode P* categories.
        if ((V >= 33 && V <= 47) || (V >= 58 && V <= 64)|| (V >= 91 && V <= 96) || (V >= 123 && V <= 126))
            a = true;
        else a = false;
        bool isAscii = a;

        return isAscii || Rune.GetUnicodeCategory(c) is
           UnicodeCategory.ConnectorPunctuation
        or UnicodeCategory.DashPunctuation
        or UnicodeCategory.OpenPunctuation
        or UnicodeCategory.ClosePunctuation
        or UnicodeCategory.InitialQuotePunctuation
        or UnicodeCategory.FinalQuotePunctuation
        or UnicodeCategory.OtherPunctuation;
    }

    // BERT splits CJK ideographs per code point so every glyph is its own atom.
    private static bool IsChineseCharacter(Rune c)
    {
        int v = c.Value;
        // Only ideographs: Hiragana, Katakana and Hangul are not split per code point.
        return (v >= 0x4E00 && v <= 0x9FFF)   || // CJK Unified Ideographs
               (v >= 0x3400 && v <= 0x4DBF)   || // CJK Unified Ideographs Extension A
               (v >= 0x20000 && v <= 0x2A6DF) || // CJK Unified Ideographs Extension B
               (v >= 0x2A700 && v <= 0x2B73F) || // CJK Unified Ideographs Extension C
               (v >= 0x2B740 && v <= 0x2B81F) || // CJK Unified Ideographs Extension D
               (v >= 0x2B820 && v <= 0x2CEAF) || // CJK Unified Ideographs Extension E
               (v >= 0xF900 && v <= 0xFAFF)   || // CJK Compatibility Ideographs
               (v >= 0x2F800 && v <= 0x2FA1F);   // CJK Compatibility Ideographs Supplement
    }

    private void FlushAtom(List<(string Lower, int Start, int End)> atom, List<WordPieceToken> tokens)
    {
        if (atom.Count > 0)
            Wordpiece(atom, tokens);
        // Cleared even when empty so the same list is reused for the next word.
        atom.Clear();
    }
}
