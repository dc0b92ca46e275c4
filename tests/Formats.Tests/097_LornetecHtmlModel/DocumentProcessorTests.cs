/*
 * Round-trips small HTML through DocumentProcessor, parsing and preprocessing, then
 * postprocessing, then serializing, under different ProcessingOptions presets.
 */
using System.Text.RegularExpressions;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Processing;
using Xunit;

namespace Lornetec.Formats.Tests;

public class DocumentProcessorTests
{
    private static string Roundtrip(ProcessingOptions options, string html)
    {
        var processor = new DocumentProcessor(options);
        var document = processor.ParseAndPreprocess(html);
        processor.Postprocess(document);
        return new HtmlSerializer().Serialize(document);
    }

    [Fact]
    public void FontWithEmptySizeKeepsItsText()
    {
        var html = Roundtrip(ProcessingOptions.AcceptRejectOptions,
            "<html><body><p><font size=\"\">small print</font></p></body></html>");

        Assert.Contains("small print", html);
    }

    [Fact]
    public void ConsecutiveListItemsStayInOneList()
    {
        var html = Roundtrip(ProcessingOptions.CompareLeftOptions,
            "<html><body><ol><li>one</li><li>two</li><li>three</li></ol></body></html>");

        // The pattern counts opening ol tags only, not closing ones, so a single match means the
        // three items stayed in one list.
        Assert.Single(Regex.Matches(html, "<ol[ >]"));
    }
}
