/*
 * Checks that the Ask option's friendly label differs from Auto's and converts back to Ask.
 */
using Lornetec.CompareRunner;
using Xunit;

namespace Lornetec.Runner.Tests;

public sealed class OcrUiOptionHelperTests
{
    [Fact]
    public void AskKeepsItsOwnLabelAndReadsBackAsAsk()
    {
        var label = OcrUiOption.Ask.ToFriendlyString();

        Assert.NotEqual(OcrUiOption.Auto.ToFriendlyString(), label);
        Assert.Equal(OcrUiOption.Ask, label.FromFriendlyString());
    }
}
