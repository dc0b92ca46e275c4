/*
 * Wraps a w:dir or w:bdo element and its children in one ReadingDir item. Each child goes to the
 * shared global parser, and its results are treated as paragraph content and paired with the
 * element name and the w:val attribute.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using static Lornetec.Utilities.NetStandard.Diagnostics.Assert;

namespace Lornetec.Docx.Model.Parsers
{
    internal class ReadingDirParser : IParser
    {
        private readonly IParser _globalParser;

        private static readonly XName[] _readingOrderNames = { XNames.W.dir, XNames.W.bdo };

        public ReadingDirParser(IParser globalParser)
        {
            _globalParser = globalParser;
        }

        public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
        {
            // Because Parse is an iterator, ParseCore and its name check run only when the caller
            // enumerates the single result.
            yield return ParseCore(element, part);
        }

        private IDocxContent ParseCore(IReadOnlyXElement element, IModelPartContext part)
        {
            That(_readingOrderNames.Contains(element.Name), "_readingOrderNames.Contains(element.Name)");
            
            // Nothing is parsed here yet: children are parsed and cast only when this sequence is
            // enumerated, so non-paragraph output fails the cast at that point.
            var paragraphContent = element.Elements()
               .SelectMany(e => _globalParser.Parse(e, part))
               .Cast<IParagraphContent>();

            // A missing w:val attribute leaves val null.
            string val = element.Attribute(XNames.W.val)?.Value;
            return new ReadingDir(element.Name, val.AssertNotNull(), paragraphContent);
        }
    }
}
