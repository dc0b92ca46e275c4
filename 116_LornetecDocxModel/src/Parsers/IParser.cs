/*
 * Contract for turning one XML element, read within its owning part, into zero or more content
 * items.
 */
using System.Collections.Generic;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers
{
    internal interface IParser
    {
        IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part);
    }
}
