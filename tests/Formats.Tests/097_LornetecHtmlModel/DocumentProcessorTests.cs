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

}
