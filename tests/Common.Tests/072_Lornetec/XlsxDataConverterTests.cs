/*
 * A changed-cell colour in the raw scheme must come out as
 * inlineMarkupScheme.cellModified.highlightColor, with no textColor key.
 */
using Lornetec.ComparisonData.Converters.Xlsx;
using Xunit;

namespace Lornetec.Common.Tests;

public class XlsxDataConverterTests
{
    [Fact]
    public void Convert_ModifiedCellColourIsAHighlightNotTheTextColour()
    {
        var raw = new RawXlsxData { InlineMarkupScheme = new RawXlsxInlineMarkupScheme { ChangedCellValueColour = "#FFFF00" } };

        var cellModified = XlsxDataConverter.Convert(raw)["inlineMarkupScheme"]!["cellModified"]!.AsObject();

        Assert.Equal("#FFFF00", (string?)cellModified["highlightColor"]);
        Assert.False(cellModified.ContainsKey("textColor"));
    }
}
