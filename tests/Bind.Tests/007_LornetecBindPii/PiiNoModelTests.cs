/*
 * Covers the PII session pool's failure paths and the WordPiece tokenizer. Rent must raise
 * PiiModelUnavailableException when the model file is absent or does not match the expected
 * digest, and the message names the missing file or the expected digest. The tokenizer tests build
 * a vocabulary in memory, where each entry's id is its line index, and check ids, continuation
 * flags and character offsets.
 */
using Lornetec.Bind.Pii;
using Xunit;

namespace Lornetec.Bind.Tests;

public class PiiNoModelTests
{
    private const string Pin = "0000000000000000000000000000000000000000000000000000000000000000";

    [Fact]
    public void Rent_WithoutModelFile_ReportsModelUnavailable()
    {
        // A fresh, empty directory ensures the model file is missing.
        var dir = Directory.CreateTempSubdirectory().FullName;
        using var pool = new PiiSessionPool();

        var error = Assert.Throws<PiiModelUnavailableException>(() => pool.Rent(new PiiModelSpec(dir, Pin, Pin, 1)));

        Assert.Contains(PiiSessionPool.ModelFile, error.Message);
    }

    [Fact]
    public void Rent_WithWrongPin_ReportsTheDigest()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        // The file now exists, so Rent gets past the missing-file check, and the message must show
        // "expected " followed by the pin.
        File.WriteAllBytes(Path.Combine(dir, PiiSessionPool.ModelFile), [1, 2, 3]);
        using var pool = new PiiSessionPool();

        var error = Assert.Throws<PiiModelUnavailableException>(() => pool.Rent(new PiiModelSpec(dir, Pin, Pin, 1)));

        Assert.Contains("expected " + Pin, error.Message);
    }

    [Fact]
    public void Tokenizer_SplitsIntoLongestPieces()
    {
        var tokenizer = new WordPieceTokenizer(["[PAD]", "[UNK]", "[CLS]", "[SEP]", "un", "##aff", "##able", "caf", "##e", ","]);

        // Ids 0–3 are the special tokens, so [UNK] is 1. "Unaffable" becomes un, ##aff, ##able (4,
        // 5, 6), and "," is its own token (9). "Café" becomes caf, ##e (7, 8), so case and the
        // accent are dropped. "xyz" matches no pieces and becomes [UNK] (1). Offsets index the
        // original text: "Café" spans 11–15 and the unknown word 16–19.
        var tokens = tokenizer.Tokenize("Unaffable, Café xyz");

        Assert.Equal([4, 5, 6, 9, 7, 8, 1], tokens.Select(t => t.Id));
        // Continues is true only for the ## pieces that extend the previous token within the same
        // word.
        Assert.Equal([false, true, true, false, false, true, false], tokens.Select(t => t.Continues));
        Assert.Equal((16, 19), (tokens[^1].Start, tokens[^1].End));
        Assert.Equal((11, 15), (tokens[4].Start, tokens[6 - 1].End));
    }

    [Fact]
    public void Tokenizer_VocabWithARepeatedLine_KeepsLineNumbersAsIds()
    {
        var tokenizer = new WordPieceTokenizer(["[PAD]", "[UNK]", "[CLS]", "[SEP]", "un", "un", "##aff", "##able"]);

        Assert.Equal([4, 6, 7], tokenizer.Tokenize("unaffable").Select(t => t.Id));
    }
}
