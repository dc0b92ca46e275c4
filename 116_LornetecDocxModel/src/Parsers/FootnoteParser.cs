/*
 * Turns a w:footnote element into one Footnote. Child elements go through the shared global parser
 * and are cast to block content, w:id becomes the footnote id, and the optional w:type becomes a
 * notes type or null.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using JetBrains.Annotations;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Notes;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers
{
    internal class FootnoteParser : IParser
    {
        private readonly IParser globalParser;

        public FootnoteParser(IParser globalParser)
        {
            this.globalParser = globalParser;
        }

        /// <summary>
        /// An iterator, so the name assertion and the id and type parsing run only when the result
        /// is first enumerated.
        /// </summary>
        [NotNull, ItemNotNull]
        public IEnumerable<IDocxContent> Parse([NotNull] IReadOnlyXElement element, IModelPartContext part)
        {
            Assert.That(element.Name == XNames.W.footnote, "element.Name == W.footnote");
            var children = element.Elements()
                .SelectMany(e => globalParser.Parse(e, part))
                .Cast<IBlockContent>();

            yield return new Footnote(children, ParseId(element), GetType(element));
        }

        [NotNull]
        private static FootnoteId ParseId([NotNull] IReadOnlyXElement element)
        {
            var idAttribute = element.Attribute(XNames.W.id).AssertNotNull().Value;
            // Invariant culture keeps the parse independent of the current locale; a value that is
            // not an integer or is outside Int32 range throws instead of producing an id.
            var id = int.Parse(idAttribute, CultureInfo.InvariantCulture);
            return FootnoteId.From(id);
        }

        [CanBeNull]
        private static NotesType GetType([NotNull] IReadOnlyXElement element)
        {
            var typeAttribute = element.Attribute(XNames.W.type)?.Value;
            // A missing, empty or unrecognised type gives null rather than an error.
            if (string.IsNullOrEmpty(typeAttribute))
                return null;

            if (!StringEnumeration.TryParse(typeAttribute, true, out NotesType type))
                return null;

            return type;
        }
    }
}
