/*
 * Checks that MatchToMoveConverter, built with 20 and the shared character options, returns no
 * values for an empty EditScript.
 */
using Lornetec.CDiff;
using Lornetec.Collections;
using Lornetec.Compare.Common;
using Lornetec.Compare.Common.Moves;
using Xunit;

namespace Lornetec.Common.Tests;

public class MatchToMoveConverterTests
{
    [Fact]
    public void An_empty_edit_script_gives_an_empty_result()
    {
        var result = new MatchToMoveConverter(20, DelInsSorterTests.Options).GroupMatchesIntoMoves(new EditScript());

        Assert.Empty(result.Values);
    }
}
