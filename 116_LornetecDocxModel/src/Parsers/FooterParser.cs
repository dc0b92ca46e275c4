/*
 * Turns a w:ftr element into one Footer whose block children come from the shared global parser,
 * kept with the namespace declarations read from the footer element.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers
{
    internal class FooterParser : IParser
    {
        private readonly IParser globalParser;

        public FooterParser(IParser globalParser)
        {
            this.globalParser = globalParser;
        }

        [NotNull, ItemNotNull]
        public IEnumerable<IDocxContent> Parse([NotNull] IReadOnlyXElement element, IModelPartContext part)
        {
            Assert.That(element.Name == XNames.W.ftr, "element.Name == W.ftr");
            // Deferred query: children are parsed and cast only when the sequence is enumerated,
            // and a child yielding non-block content throws at that point.
            var children = element.Elements()
                .SelectMany(e => globalParser.Parse(e, part))
                .Cast<IBlockContent>();

            var nsDeclarations = NamespaceDeclarations.From(element);
            yield return new Footer(children, nsDeclarations);
        }
    }
}
