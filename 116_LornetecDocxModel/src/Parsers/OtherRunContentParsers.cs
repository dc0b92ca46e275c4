/*
 * Parsers for run-level content: math zones, math paragraphs, breaks and symbols. The two math
 * parsers hand each child element back to the shared global parser and wrap whatever it yields.
 * The paragraph parser relies on that parser turning each oMath child into an OMath. The break and
 * symbol parsers read their attributes directly and yield one item each.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Model.Content;
using Lornetec.Xml;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Content.Math;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.Parsers
{
    internal class OMathParser(IParser globalParser) : IParser
    {
        public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
        {
            Assert.That(element.Name == XNames.M.oMath, "element.Name == M.oMath");
            // This query is not run here. It runs, and parses the children, each time the sequence
            // is enumerated.
            IEnumerable<IDocxContent> content =
                element.Elements()
                .SelectMany(e => globalParser.Parse(e, part));
            yield return new OMath(content);
        }
    }

    internal class OMathParagraphParser(IParser globalParser) : IParser
    {
        public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
        {
            Assert.That(element.Name == XNames.M.oMathPara, "element.Name == M.oMathPara");
            MathElementProperties properties = new(element.Element(XNames.M.oMathParaPr), XNames.M.oMathParaPr);
            // Only oMath children are parsed. Unlike OMathParser, the results are collected into a
            // list straight away, and Cast throws if the global parser yields anything other than
            // OMath.
            List<OMath> maths =
                [.. element
                .Elements(XNames.M.oMath)
                .SelectMany(e => globalParser.Parse(e, part))
                .Cast<OMath>()];

            yield return new OMathParagraph(maths, properties);
        }
    }

    internal class BreakParser : IParser
    {
        public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
        {
            Assert.That(element.Name == XNames.W.br, "element.Name == W.br");
            // Both attributes are read independently, and either may be absent.
            BreakType? type = Conversions.ParseEnumOrNull<BreakType>(element.Attribute(XNames.W.type));
            BreakClear? clear = Conversions.ParseEnumOrNull<BreakClear>(element.Attribute(XNames.W.clear));
            yield return new Break(type, clear);
        }
    }

    internal class SymbolParser : IParser
    {
        public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
        {
            Assert.That(element.Name == XNames.W.sym, "element.Name == W.sym");
            // The char attribute is read as hexadecimal: "F0B7" gives 61623, which is U+F0B7. A
            // missing attribute fails the assertion, while a missing font just leaves the font
            // null.
            char c = (char)Convert.ToInt32(element.Attribute(XNames.W.@char).AssertNotNull().Value, 16);
            string? font = element.Attribute(XNames.W.font)?.Value;
            yield return new Symbol(c, font);
        }
    }
}
