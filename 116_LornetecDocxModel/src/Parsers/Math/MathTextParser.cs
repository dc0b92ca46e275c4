/*
 * Turns an m:t element into a single MathText holding its text content.
 */
using System.Collections.Generic;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Math;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers.Math;

internal class MathTextParser : IParser
{
    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
    {
        Assert.That(element.Name == XNames.M.t, "element.Name == M.t");
        // As an iterator, the name check runs only when the result is enumerated, not when Parse
        // is called.
        yield return new MathText(element.Value);
    }
}
