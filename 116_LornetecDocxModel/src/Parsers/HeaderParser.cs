/*
 * Builds one Header from a w:hdr element: each child goes through the global parser, the results
 * must all be block content, and the element's namespace declarations are kept with them.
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
    internal class HeaderParser : IParser
    {
        private readonly IParser mGlobalParser;

        public HeaderParser(IParser globalParser)
        {
            mGlobalParser = globalParser;
        }

        public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
        {
            Assert.That(element.Name == XNames.W.hdr, "element.Name == W.hdr");

            // A child that parses to anything other than IBlockContent makes Cast throw when the
            // sequence is enumerated.
            var content = element.Elements().SelectMany(e => mGlobalParser.Parse(e, part)).Cast<IBlockContent>();
            var ns = NamespaceDeclarations.From(element);
            yield return new Header(content, ns);
        }
    }
}
