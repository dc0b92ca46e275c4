/*
 * Checks small collection, search, statistics, enum and sequence helpers with xUnit facts. Each
 * fact builds a tiny input and asserts exact results, so the expected values also pin down the
 * edge rules: tie order, what a missing key or out-of-range value gives, and which input throws.
 */
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.DataStructures;
using Lornetec.Utilities.NetStandard.Enums;
using Lornetec.Utilities.NetStandard.Extensions;
using Xunit;

namespace Lornetec.Base.Tests;

public class CollectionsTests
{
    private enum Colour { Red, Green }

    [Fact]
    public void ImmutableList_ComparesByContent()
    {
        var a = new[] { 1, 2, 3 }.AsImmutableList();
        var b = new ImmutableList<int>(new List<int> { 1, 2, 3 });

        Assert.Equal(a, b);
        Assert.Equal(a.GetHashCode(), b.GetHashCode());
        // The same items in another order must compare unequal, so equality follows order as well
        // as content.
        Assert.NotEqual(a, new[] { 3, 2, 1 }.AsImmutableList());
    }

    [Fact]
    public void DefaultDictionary_CreatesMissingValueOnRead_AlsoThroughInterface()
    {
        var dict = new DefaultDictionary<string, List<int>>();
        dict["a"].Add(1);
        IDictionary<string, List<int>> asInterface = dict;
        // Reading "b" through IDictionary must also create the list; a count of 2 proves both
        // reads inserted a key.
        asInterface["b"].Add(2);

        Assert.Equal(new[] { 1 }, dict["a"]);
        Assert.Equal(2, dict.Count);
    }

    [Fact]
    public void Counter_MostCommon_OrdersByCountThenFirstSeen()
    {
        var counter = new Counter<char>("abbcc");

        // "abbcc" counts a=1, b=2, c=2; b and c tie, so b comes first as it was seen first, then
        // a. An unseen key reads as 0.
        Assert.Equal(new[] { 'b', 'c', 'a' }, counter.MostCommon().Select(pair => pair.Key));
        Assert.Equal(0, counter['z']);
    }

    [Fact]
    public void DictList_LinksNodesInInsertionOrder()
    {
        var list = new[] { "x", "y", "z" }.ToDictList(s => s, s => s.ToUpperInvariant());

        Assert.Equal("X", list.Root!.Value);
        Assert.Equal("Z", list["y"].Next!.Value);
        Assert.Equal("X", list["y"].Previous!.Value);
        Assert.Null(list["z"].Next);
        Assert.Throws<ArgumentException>(() => list.AddToEnd("x", "again"));
    }

    [Fact]
    public void MatchesToAlignment_PutsUnmatchedLeftBeforeRight()
    {
        // With one match (left 1, right 0) over two items a side, unmatched left 0 comes before
        // the match and unmatched right 1 after it.
        var alignment = ListAligner.MatchesToAlignment(new[] { (1, 0) }, 2, 2).ToList();

        Assert.Equal(
            new[] { new AlignmentPair(0, null), new AlignmentPair(1, 0), new AlignmentPair(null, 1) },
            alignment);
    }

    [Fact]
    public void Align_FindsBestNonCrossingMatches()
    {
        var alignment = ListAligner.Align(
            new[] { "a", "b", "c" }, new[] { "b", "c", "d" },
            (l, r) => l == r ? 100 : 0, maxDistance: 10, maxScore: 100);

        Assert.Equal(
            new[]
            {
                new AlignmentPair(0, null), new AlignmentPair(1, 0), new AlignmentPair(2, 1), new AlignmentPair(null, 2)
            },
            alignment);
    }

    [Fact]
    public void BinarySearch_InfimumSupremumAndRange()
    {
        var sorted = new List<double> { 1, 3, 5, 7 };

        // In 1,3,5,7 the infimum of 4.0 is index 1 (value 3) and the supremum index 2 (value 5);
        // keys beyond either end give null, and the range 3 to 7 leaves out 7.
        Assert.Equal(1, sorted.BinarySearchForInfimum(4.0));
        Assert.Null(sorted.BinarySearchForInfimum(0.5));
        Assert.Equal(2, sorted.BinarySearchForSupremum(4.0));
        Assert.Null(sorted.BinarySearchForSupremum(8.0));
        Assert.Equal(new[] { 3.0, 5.0 }, sorted.BinarySearchForRange(3.0, 7.0));
    }

    [Fact]
    public void Median_AveragesTwoMiddleValuesForEvenCount()
    {
        // Sorted, 4,1,3,2 is 1,2,3,4, so the median averages 2 and 3 to 2.5.
        Assert.Equal(2.5f, new List<float> { 4, 1, 3, 2 }.Median());
        Assert.Equal(new[] { 2.0, 3.0 }, new[] { 4.0, 1, 3, 2 }.MiddleHalf(2));
    }

    [Fact]
    public void EnumUtils_RefusesUndefinedNumericValue()
    {
        Assert.True("green".TryParseDefined(true, out Colour colour));
        Assert.Equal(Colour.Green, colour);
        Assert.False(EnumUtils.TryParseDefined<Colour>("42", out _));
        Assert.Throws<ArgumentException>(() => "Blue".ParseDefined<Colour>());
    }

    [Fact]
    public void SplitAfter_EndsGroupAfterMatchingItem()
    {
        var groups = new[] { 1, 2, 3, 5, 4 }.SplitAfter(i => i % 2 == 0).ToList();

        // Each even item closes its group: 2 ends the first, 4 the second.
        Assert.Equal(new[] { new List<int> { 1, 2 }, new List<int> { 3, 5, 4 } }, groups);
    }

    [Fact]
    public void ClipBetween_AcceptsBoundsInEitherOrder()
    {
        // Bounds come high first: 0.65 lies inside and is kept, 1.0 drops to 0.9, and 3 rises to
        // the lower bound 15.
        Assert.Equal(0.65, 0.65.ClipBetween(0.9, 0.4));
        Assert.Equal(0.9, 1.0.ClipBetween(0.9, 0.4));
        Assert.Equal(15, 3.ClipBetween(15, 40));
    }

    [Fact]
    public void ArgMin_KeepsFirstOnTie()
    {
        var items = new[] { ("a", 2), ("b", 1), ("c", 1) };

        // b and c both score 1; the earlier item, b, wins. An empty sequence throws rather than
        // giving a default.
        Assert.Equal("b", items.ArgMin(item => item.Item2).Item1);
        Assert.Throws<InvalidOperationException>(() => Array.Empty<int>().ArgMax(i => i));
    }
}
