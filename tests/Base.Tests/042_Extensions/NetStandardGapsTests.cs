/*
 * Checks small extension helpers over Side, Type, string, numbers, Stream and paths, plus
 * ComparisonId creation. Each test calls a helper on literal input and compares the result with a
 * fixed expected value.
 */
using System.IO;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Xunit;

namespace Lornetec.Base.Tests;

public class NetStandardGapsTests
{
    private enum Colour { Red }

    [Fact]
    public void Side_OtherSideAndSelect()
    {
        Assert.Equal(Side.Right, Side.Left.OtherSide());
        Assert.Equal(Side.Left, Side.Right.OtherSide());
        // Select returns its second argument for Right.
        Assert.Equal("r", Side.Right.Select("l", "r"));
    }

    [Fact]
    public void IsNullableEnum_OnlyForNullableOfEnum()
    {
        // Only Nullable of an enum qualifies; the bare enum and int? both return false.
        Assert.True(typeof(Colour?).IsNullableEnum());
        Assert.False(typeof(Colour).IsNullableEnum());
        Assert.False(typeof(int?).IsNullableEnum());
    }

    [Fact]
    public void CaseInsensitiveComparisons()
    {
        Assert.True(@"HKEY\Software\Policies\X".ContainsIgnoringCase("policies"));
        Assert.True("AUTO".EqualIgnoringCase("auto"));
        // A null comparand returns false instead of throwing.
        Assert.False("auto".EqualIgnoringCase(null));
        Assert.Equal("fixed", "FIXED".ToLowerInvariantQuiet());
    }

    [Fact]
    public void NumbersToText_UseInvariantCulture()
    {
        // Invariant formatting uses the ASCII hyphen for the sign and no group separators.
        Assert.Equal("-1234", (-1234).IntToStr());
        // 5000000000 exceeds the Int32 range, so the long overload is needed.
        Assert.Equal("5000000000", 5000000000L.LongToStr());
    }

    [Fact]
    public void ReadFully_ReadsFromPositionToEnd()
    {
        var stream = new MemoryStream(new byte[] { 1, 2, 3, 4 });
        // Reading one byte first shows that ReadFully starts at the current position and returns
        // the remaining three bytes.
        stream.ReadByte();
        Assert.Equal(new byte[] { 2, 3, 4 }, stream.ReadFully());
    }

    [Fact]
    public void Child_CombinesPath()
    {
        Assert.Equal(Path.Combine("base", "logs"), "base".Child("logs"));
    }

    [Fact]
    public void ComparisonId_CreateIsUnique_AndPrintsValue()
    {
        var id = ComparisonId.Create();
        // Two consecutive Create calls must differ, and ToString prints just the Value.
        Assert.NotEqual(id, ComparisonId.Create());
        Assert.Equal(id.Value, id.ToString());
    }
}
