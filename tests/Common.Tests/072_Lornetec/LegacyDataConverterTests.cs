/*
 * Checks that LegacyDataConverter finishes when a move's MoveId is null, and that such a move adds
 * nothing to the side-by-side move details.
 */
using System.Collections.Generic;
using Lornetec.ComparisonData.Converters.Legacy;
using Xunit;

namespace Lornetec.Common.Tests;

public class LegacyDataConverterTests
{
    [Fact]
    public void A_move_without_an_id_does_not_stop_the_conversion()
    {
        var input = new RawLegacyData { Changes = new List<LegacyChange>(), Moves = new List<LegacyMove> { new LegacyMove { Kind = "move", MoveId = null } } };

        var result = LegacyDataConverter.Convert(input, new LegacyConverterSession());

        Assert.Empty(result.MoveOperationDetails.SideBySide);
    }
}
