using System.Collections.Generic;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers
{
    /// <summary>
    /// Allows successfully parsing documents with nodes that should be ignored/excluded in edit session/"live" contexts
    /// </summary>
    internal class NoOpParser : IParser
    {
        public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
        {
            // Yields nothing, so the element vanishes from the model rather than failing the
            // parse.
            return System.Array.Empty<IDocxContent>();
        }
    }
}
