/*
 * Turns a w:footnotes element into a single Footnotes object by handing each child element to the
 * shared global parser and keeping the element's namespace declarations.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Model.Parsers
{
    internal class FootnotesParser : IParser
    {
        private readonly IParser mGlobalParser;

        public FootnotesParser(IParser globalParser)
        {
            mGlobalParser = globalParser;
        }

        public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
        {
            // Because this method is an iterator, the name check runs only once the result is
            // enumerated.
            Assert.That(element.Name == XNames.W.footnotes, "element.Name == W.footnotes");

            // Cast throws InvalidCastException during enumeration if any child result is not a
            // Footnote.
            var footnotes = element.Elements().SelectMany(e => mGlobalParser.Parse(e, part)).Cast<Footnote>();
            var ns = NamespaceDeclarations.From(element);
            yield return new Footnotes(footnotes, ns);
        }
    }
}
