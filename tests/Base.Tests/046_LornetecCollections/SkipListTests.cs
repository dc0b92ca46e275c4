/*
 * Tests the ordered SkipList and EditScript. Make builds a SkipList whose values are "v" plus the
 * key, so each lookup can be checked against its key. An EditScript is a sequence of operations
 * (Equal, DelIns and Move), each keyed by a Key(left, right) that gives where it starts in the
 * left and right texts. Appending advances End, and searches, range cuts and text reads map a
 * position on one side back to an operation.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Collections;
using Xunit;

namespace Lornetec.Base.Tests;

public class SkipListTests
{
    private static SkipList<int, string> Make(params int[] keys)
    {
        var list = new SkipList<int, string>();
        foreach (var k in keys)
            list.Insert(k, "v" + k);
        return list;
    }

    [Fact]
    public void Enumerates_InKeyOrder()
    {
        var list = Make(5, 1, 9, 3);
        // Keys come out sorted whatever the insertion order.
        Assert.Equal(new[] { 1, 3, 5, 9 }, list.Keys.ToArray());
    }

    [Fact]
    public void Search_LessThanEq_FindsLargestKeyNotAbove()
    {
        var list = Make(10, 20, 30);
        // With lessThanEq the search returns the largest key not above the probe, including an
        // exact match.
        Assert.Equal(20, list.Search(25, lessThanEq: true).Key);
        Assert.Equal(20, list.Search(20, lessThanEq: true).Key);
    }

    [Fact]
    public void Search_GreaterDirection_FindsSmallestKeyAbove()
    {
        var list = Make(10, 20, 30);
        // Without lessThanEq it returns the smallest key above the probe.
        Assert.Equal(30, list.Search(25).Key);
    }

    [Fact]
    public void Search_NothingInDirection_ThrowsKeyNotFound()
    {
        var list = Make(10, 20);
        Assert.Throws<KeyNotFoundException>(() => list.Search(5, lessThanEq: true));
        // The default direction is strictly greater, so searching 20 in {10, 20} finds nothing
        // above it and throws rather than returning 20.
        Assert.Throws<KeyNotFoundException>(() => list.Search(20));
    }

    [Fact]
    public void Delete_RemovesAndReturnsValue()
    {
        var list = Make(1, 2, 3);
        Assert.True(list.Delete(2, out var value));
        Assert.Equal("v2", value);
        // A second delete of the same key returns false.
        Assert.False(list.Delete(2));
        Assert.Equal(new[] { 1, 3 }, list.Keys.ToArray());
    }
}

public class EditScriptTests
{
    [Fact]
    public void Appends_MergeAdjacentEquals_AndTrackEnd()
    {
        var script = new EditScript();
        script.AppendEqual("ab");
        script.AppendEqual("cd");
        script.AppendDelIns("x", "yz");

        // The two Equal appends merge into one operation, leaving two values: Eq("abcd") and
        // DelIns("x", "yz"). End is (4+1, 4+2) = (5, 6).
        Assert.Equal(2, script.Values.Count);
        Assert.Equal(new Key(5, 6), script.End);
        Assert.Equal(("abcdx", "abcdyz"), script.LeftAndRightText());
    }

    [Fact]
    public void SearchLeft_FindsOperationHoldingPosition()
    {
        var script = new EditScript();
        script.AppendEqual("abc");
        script.AppendDelIns("de", "f");
        script.AppendEqual("gh");

        // The operations start at (0,0), (3,3) and (5,4). Left position 4 lies inside the deletion
        // "de" (left 3–5), so SearchLeft returns (3,3). Right position 5 lies inside "gh" (right
        // 4–6), so SearchRight returns (5,4).
        Assert.Equal(new Key(3, 3), script.SearchLeft(4).Key);
        Assert.Equal(new Key(5, 4), script.SearchRight(5).Key);
    }

    [Fact]
    public void GetTextBeforeAndAfterPoint_ReadEachSide()
    {
        var script = new EditScript();
        script.AppendEqual("hello ");
        script.AppendDelIns("old", "new");
        script.AppendEqual(" world");

        // The left text is "hello old world" and the right is "hello new world". Before position 7
        // on the left is "hello o", and from position 7 on the right is "ew world".
        Assert.Equal("hello o", script.GetTextBeforePoint(Lornetec.Utilities.NetStandard.Side.Left, 7, 10));
        Assert.Equal("ew world", script.GetTextAfterPoint(Lornetec.Utilities.NetStandard.Side.Right, 7, 10));
    }

    [Fact]
    public void GetRange_ClipsBoundaryOperations()
    {
        var script = new EditScript();
        script.AppendEqual("abcd");
        script.AppendDelIns("ef", "XYZ");

        // The left text is "abcdef" and the right "abcdXYZ". The range from (2,2) to (5,6) cuts
        // the first Equal to "cd" and the DelIns to "e"/"XY", giving ("cde", "cdXY").
        var range = script.GetRange(new Key(2, 2), new Key(5, 6));

        Assert.Equal(("cde", "cdXY"), range.LeftAndRightText());
    }

    [Fact]
    public void StringConstructors_TreatNullAsEmpty()
    {
        var script = new EditScript(new Operation[] { new Equal("ab"), new DelIns("c", null) });
        // The null insertion counts as empty, so the right side ends after "ab".
        Assert.Equal(("abc", "ab"), script.LeftAndRightText());
    }

    [Fact]
    public void Move_IsRebuiltWithItsId()
    {
        var script = new EditScript(new Operation[] { new Move(new System.Text.StringBuilder("a"), new System.Text.StringBuilder("b"), 7) });
        // The script rebuilds the Move but keeps its id, 7.
        Assert.Equal(7, Assert.IsType<Move>(Assert.Single(script.Values)).Id);
    }

    [Fact]
    public void ToString_RendersOperationsAsCSharpLiterals()
    {
        var script = new EditScript();
        script.AppendEqual("a\n");
        script.AppendDelIns("b", "\"c\"");

        // Strings are rendered with C# escapes for the newline and the quotes.
        Assert.Equal("[Eq(\"a\\n\"), DelIns(\"b\", \"\\\"c\\\"\")]", script.ToString());
    }
}
