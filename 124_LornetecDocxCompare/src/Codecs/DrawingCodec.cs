/*
 * Encodes and decodes w:drawing elements by sending each one to an image codec, a text-box codec
 * or the shared default codec, according to the drawing's content type. The configuration given at
 * construction decides whether images and text boxes get their own codecs or fall back to the
 * default codec. Decoding splits the difference atoms into adjacent runs of one content type. Each
 * run goes to the same codec that encoded that type, and the results are joined in order.
 */
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Format;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Docx.Compare.Codecs;

internal class DrawingCodec : IXElementCodec
{
    private readonly DefaultCodec defaultCodec;

    private readonly IXElementCodec imageCodec;

    private readonly IXElementCodec textBoxCodec;

    public DrawingCodec(SpecialCharacterManager characterManager, DocxCompareConfig config, DefaultCodec defaultCodec)
    {
        this.defaultCodec = defaultCodec;
        // When image comparison is off, the default codec encodes images as plain drawings, so the
        // Image branches below still run but give default output.
        this.imageCodec = (!config.CompareImages) ? defaultCodec : new ImageCodec(characterManager);
        this.textBoxCodec = (!config.CompareTextBoxes) ? defaultCodec : new TextBoxCodec(characterManager);
    }

    public IEnumerable<Atom> Encode(XElementCodecCore codecCore, IReadOnlyXElement element, Stack<IReadOnlyXElement> ancestors, IReadOnlyDocxPart part)
    {
        Assert.That(element.Name == W.drawing, "Expected drawing element.");
        // A content type outside the three handled values throws instead of being encoded
        // silently.
        DrawingContentType type = DrawingUtils.GetType(element);
        return type switch
        {
            DrawingContentType.Image => imageCodec.Encode(codecCore, element, ancestors, part),
            DrawingContentType.TextBox => textBoxCodec.Encode(codecCore, element, ancestors, part),
            DrawingContentType.Other => defaultCodec.Encode(codecCore, element, ancestors, part),
            _ => throw new InvalidCaseException(type),
        };
    }

    public IEnumerable<IDiffElement> Decode(XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
    {
        // Grouping gives each codec a run of atoms of one content type, so an image next to a text
        // box becomes two separate Decode calls. The query is lazy and runs only when the caller
        // enumerates it.
        return from @group in dAtoms.GroupAdjacentEnum((IDifferenceAtom atom) => GetTypeFromAtom(atom))
               from diffElement in @group.Key switch
               {
                   DrawingContentType.Image => imageCodec.Decode(codecCore, @group, depth),
                   DrawingContentType.TextBox => textBoxCodec.Decode(codecCore, @group, depth),
                   DrawingContentType.Other => defaultCodec.Decode(codecCore, @group, depth),
                   _ => throw new InvalidCaseException(@group.Key),
               }
               select diffElement;
    }

    private static DrawingContentType GetTypeFromAtom(IDifferenceAtom atom)
    {
        // The left element is used first. An atom with only a right side uses that element, and an
        // atom with neither side fails the assertion.
        IReadOnlyXElement readOnlyXElement = atom.LeftAtom?.Element ?? atom.RightAtom.AssertNotNull().Element;
        Assert.That(readOnlyXElement.Name == W.drawing, "Expected drawing element.");
        return DrawingUtils.GetType(readOnlyXElement);
    }
}
