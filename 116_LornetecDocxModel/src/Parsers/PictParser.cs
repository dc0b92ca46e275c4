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
    /// <summary>
    /// Turns a w:pict element into exactly one content object, either a text-box container or a
    /// plain drawing.
    /// </summary>
    internal class PictParser : IParser
    {
        private readonly IParser _globalParser;

        public PictParser(IParser globalParser)
        {
            _globalParser = globalParser;
        }

        public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
        {
            That(element.Name == XNames.W.pict, "element.Name == W.pict");
            
            // Classification and relationship collection both run before the type branch, so every
            // result carries its related parts.
            var type = GetPictType(element);
            var relatedParts = GetRelatedParts(element, part);

            if (type == PictType.TextBox)
            {
                var textBoxContent =
                    element.Descendants(XNames.W.txbxContent) // inside it is document body or table
                        .SelectMany(t => _globalParser.Parse(t, part))
                        .Cast<TextBoxContent>()  // body/table always generates text-carrying content
                        .ToList();
                yield return new PictTextBoxContainer(element, textBoxContent, relatedParts);
            }
            else
            {
                // Empty content cannot occur as it would not pass element pre-filtering (that is only done for top-level)
                // any frequent leaf-like element (run,image) considered "empty" has its own content generator
                // and non-generator ones are "last-ditch" efforts to pick-up everything and then they are always non-empty
                yield return new Content.Pict(element, type, relatedParts);
            }
        }

        /// <summary>
        /// Image wins over text box: a drawing holding both imagedata and txbxContent is classed as
        /// an image.
        /// </summary>
        private static PictType GetPictType(IReadOnlyXElement element) =>
            element.Descendants(XNames.VML.imagedata).FirstOrDefault() != null ? 
                PictType.Image
            : element.Descendants(XNames.W.txbxContent).FirstOrDefault() != null ?
                PictType.TextBox
            : PictType.Other;

        /// <summary>
        /// Maps each r:id found anywhere below the element to its relationship; ids that do not
        /// resolve or have no target part are dropped.
        /// </summary>
        private static Dictionary<string, ModelRelationship> GetRelatedParts(
            IReadOnlyXElement element,
            IModelPartContext part)
        {
            return element.Descendants()
                .SelectMany(e => e.Attributes(XNames.R.id), (e, attr) => (e, attr))
                .Select(a => (a.attr, a.attr.Value))
                .Select(a => (a.attr, relationship: part.TryGetRelationship(a.Value, out var r) ? r : null))
                .Where(a => a.relationship?.TargetPart != null)
                .Select(a => (id: a.attr.Value, relationship: a.relationship))
                .ToDictionaryIgnoringDoubles(f => f.id, f => f.relationship);
        }
    }
}
