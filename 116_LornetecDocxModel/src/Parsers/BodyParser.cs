using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers;

/// <summary>
/// Parses a body element.
/// </summary>
internal class BodyParser : IParser
{
    IParser _globalParser;

    /// <summary>
    /// Initializes a new instance of the <see cref="BodyParser"/> class.
    /// </summary>
    /// <param name="globalParser">The global parser.</param>
    public BodyParser(IParser globalParser)
    {
        _globalParser = globalParser;
    }

    /// <inheritdoc />
    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext? part)
    {
        Assert.That(element.Name == XNames.W.body, "element.Name == W.body");

        // An empty body element gives a Body with an empty block array.
        var blocks = element
            .Elements()
            .SelectMany(e => _globalParser.Parse(e, part))
            .Cast<IBlockContent>()
            .ToArray();

        yield return new Body(blocks);
    }
}
