/*
 * These tests cover SuffixAutomaton's diff entry points and the two statistics classes over an
 * EditScript. Each diff test first checks that the script's left and right sides rebuild the two
 * inputs exactly. It then checks the specific delete, insert or move operations. The static
 * constructor loads the native library once, before any test in the class runs.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.CDiff;
using Lornetec.CDiff.LocalCleanup;
using Lornetec.Collections;
using Lornetec.Utilities.NetCore;
using Xunit;

namespace Lornetec.Common.Tests;

public class SuffixAutomatonTests
{
    static SuffixAutomatonTests()
    {
        // Same wiring as CDiffModule: the native library is loaded from <assembly dir>/linux.
        new NativeLibraryLoader().Initialize(typeof(SuffixAutomaton).Assembly);
    }

    [Fact]
    public void BasicDiffRaw_EditScriptTurnsLeftIntoRight()
    {
        const string left = "The quick brown fox jumps";
        const string right = "The quick fox jumps over";

        // The raw form is a sequence of operations. A DelIns may have a null LeftText or
        // RightText, which the filters below skip.
        var ops = SuffixAutomaton.BasicDiffRaw(left, right).ToList();

        // Joining the left text of the operations in order must give back the left input, which
        // shows the script is complete and correctly ordered.
        Assert.Equal(left, string.Concat(ops.Where(op => op is not DelIns || op.LeftText != null).Select(op => op.LeftText)));
        Assert.Equal(right, string.Concat(ops.Where(op => op is not DelIns || op.RightText != null).Select(op => op.RightText)));
        // The edit is two separate DelIns operations: "brown " deleted and " over" inserted.
        Assert.Equal(new[] { "brown " }, ops.OfType<DelIns>().Where(op => op.Del.Length > 0).Select(op => op.LeftText));
        Assert.Equal(new[] { " over" }, ops.OfType<DelIns>().Where(op => op.Ins.Length > 0).Select(op => op.RightText));
    }

    [Fact]
    public void BasicDiff_ReplacedWordIsOneDeleteAndOneInsert()
    {
        const string left = "The tenant shall pay the rent monthly.";
        const string right = "The tenant shall pay the deposit monthly.";

        var script = SuffixAutomaton.BasicDiff(left, right);

        Assert.Equal(left, script.LeftText());
        Assert.Equal(right, script.RightText());
        // The replaced word is a single DelIns holding both sides, "rent" on the left and
        // "deposit" on the right.
        var change = Assert.Single(script.Values.OfType<DelIns>());
        Assert.Equal("rent", change.LeftText);
        Assert.Equal("deposit", change.RightText);
    }

    [Fact]
    public void RawMatchLength_CountsMatchedCharacters()
    {
        // "ab" and "cd" match in order across the two strings, giving 4. An empty side gives 0.
        Assert.Equal(4, SuffixAutomaton.RawMatchLength("abcdXYZ".AsSpan(), "abQcd".AsSpan()));
        Assert.Equal(0, SuffixAutomaton.RawMatchLength("".AsSpan(), "abc".AsSpan()));
    }

    [Fact]
    public void DiffWithAdvancedMovesExtended_DetectsMovedSentence()
    {
        const string opening = "Alpha paragraph opens the agreement here. ";
        const string moved = "Beta paragraph follows with different words. ";
        const string clause = "The moved clause states payment is due within thirty days. ";
        const string closing = "Gamma paragraph closes everything at the end.";
        // The two inputs differ only in the order of the clause and the Beta sentence.
        var left = opening + clause + moved + closing;
        var right = opening + moved + clause + closing;

        var script = SuffixAutomaton.DiffWithAdvancedMovesExtended(left, right, new[] { '\n' }, new char[0]);

        Assert.Equal(left, script.LeftText());
        Assert.Equal(right, script.RightText());
        var moves = script.Values.OfType<Move>().ToList();
        // A move appears as two operations sharing one Id: the cut from the left text and the
        // paste into the right text.
        Assert.Equal(2, moves.Count);
        Assert.Equal(moves[0].Id, moves[1].Id);
        var cut = Assert.Single(moves, m => m.Del.Length > 0);
        var paste = Assert.Single(moves, m => m.Ins.Length > 0);
        // The Beta sentence is reported as the moved block. Contains lets the block edges vary,
        // but both halves must carry the same text.
        Assert.Contains("Beta paragraph follows with different", cut.LeftText);
        Assert.Equal(cut.LeftText, paste.RightText);
    }

    [Fact]
    public void DiffWithAdvancedMoves_DetectsMovedSentenceAfterLongDotLeader()
    {
        // The same dot-leader line of 100 dots opens both texts.
        var contents = "Contents" + new string('.', 100) + " 1\n";
        const string opening = "Alpha paragraph opens the agreement here. It has two sentences in it. ";
        const string clause = "The moved clause states payment is due within thirty days. Late payment bears interest at five percent. ";
        const string moved = "Beta paragraph follows with different words. It also talks about other matters entirely. ";
        const string closing = "Gamma paragraph closes everything at the end. Nothing more is said after this.";
        var left = contents + opening + clause + moved + closing;
        var right = contents + opening + moved + clause + closing;

        var script = SuffixAutomaton.DiffWithAdvancedMoves(left, right, 20);

        Assert.Equal(left, script.LeftText());
        Assert.Equal(right, script.RightText());
        var cut = Assert.Single(script.Values.OfType<Move>(), m => m.Del.Length > 0);
        var paste = Assert.Single(script.Values.OfType<Move>(), m => m.Ins.Length > 0);
        Assert.Equal(cut.Id, paste.Id);
        Assert.Contains("Beta paragraph follows with different", cut.LeftText);
        Assert.Equal(cut.LeftText, paste.RightText);
    }

    [Fact]
    public void EditScriptStats_CountsMovesAsDeletesAndInserts()
    {
        // The equal text is "The " (4) plus "stays" (5), 9 characters. Each half of the move is
        // "moved text ", 11 characters.
        var script = new EditScript();
        script.AppendEqual("The ");
        script.AppendMove("moved text ", "", 1, null);
        script.AppendEqual("stays");
        script.AppendMove("", "moved text ", 1, null);

        // The move's cut counts as one delete of 11 characters and its paste as one insert of 11.
        var stats = new EditScriptStats(script);

        Assert.Equal(9, stats.EqLength);
        Assert.Equal(11, stats.DelLength);
        Assert.Equal(11, stats.InsLength);
        Assert.Equal(1, stats.DelCount);
        Assert.Equal(1, stats.InsCount);
    }

    [Fact]
    public void ExtendedEditScriptStats_CountsMovesAsDeletesAndInserts()
    {
        var script = new EditScript();
        script.AppendEqual("The ");
        script.AppendMove("moved text ", "", 1, null);
        script.AppendEqual("stays");
        script.AppendMove("", "moved text ", 1, null);

        // Characters in the set are left out of the lengths: "The " counts 3 and "stays" 5, giving
        // 8, and "moved text " less its two spaces counts 9.
        var stats = new ExtendedEditScriptStats(script, new HashSet<char> { ' ' });

        Assert.Equal(8, stats.EqLength);
        Assert.Equal(9, stats.DelLength);
        Assert.Equal(9, stats.InsLength);
        Assert.Equal(1, stats.DelCount);
        Assert.Equal(1, stats.InsCount);
    }
}
