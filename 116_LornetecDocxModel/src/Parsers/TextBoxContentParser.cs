/*
 * Wraps a txbxContent element in one TextBoxContent built from its children, each parsed by the
 * shared global parser.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
namespace Lornetec.Docx.Model.Parsers
{
  internal class TextBoxContentParser : IParser
  {
    private readonly IParser globalParser;

    public TextBoxContentParser(IParser globalParser)
    {
      this.globalParser = globalParser;
    }

    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
    {
      Assert.That(element.Name == XNames.W.txbxContent, "element.Name == W.txbxContent");

      // ToArray parses all children at once, and Cast throws InvalidCastException if the global
      // parser yields anything that is not block content.
      IBlockContent[] contents =
        element.Elements().SelectMany(e => globalParser.Parse(e, part)).Cast<IBlockContent>().ToArray();

      yield return new TextBoxContent(contents);
    }
  }
}
