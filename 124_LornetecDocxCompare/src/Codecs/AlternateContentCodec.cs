/*
 * Encodes an mc:AlternateContent element as a single diff atom when its mc:Choice holds a
 * recognised drawing, and otherwise hands it to the core's default encoding. The atom's character
 * comes from the pre-aligned elements or from the drawing codec's encoding of the drawing. That
 * character is remapped through a per-instance cache so equal drawings share one character.
 * Decoding turns each difference atom into a DiffAlternateContent.
 */
#nullable disable

using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs;

/// <summary>
///     Handles alternate content.
/// </summary>
internal class AlternateContentCodec : IXElementCodec
{
    // NOTE: We keep this around to avoid generating new special characters for the same alternate content.
    private readonly Dictionary<char, char> _alternateContentToSpecialCharacter = new Dictionary<char, char>();
    private readonly SpecialCharacterManager _characterManager;
    private readonly DrawingCodec _drawingCodec;
    private readonly PreAlignedElements _preAlignedElements;

    public AlternateContentCodec(
        SpecialCharacterManager characterManager,
        PreAlignedElements preAlignedElements,
        DrawingCodec drawingCodec)
    {
        _characterManager = characterManager;
        _preAlignedElements = preAlignedElements;
        _drawingCodec = drawingCodec;
    }

    public IEnumerable<Atom> Encode(
        XElementCodecCore codecCore, IReadOnlyXElement element, Stack<IReadOnlyXElement> ancestors,
        IReadOnlyDocxPart part)
    {
        Assert.That(
            element.Name == XNames.MC.AlternateContent,
            "element.Name == MC.AlternateContent");

        // Only the first w:drawing directly under mc:Choice is considered; a missing mc:Choice
        // fails the assertion rather than falling back.
        var drawing =
            element
                .Element(XNames.MC.Choice).AssertNotNull()
                .Elements(XNames.W.drawing).FirstOrDefault();

        if (drawing is null || DrawingUtils.GetType(drawing) == DrawingContentType.Other)
        {
            // Just use our default structure as a safe fallback.
            return codecCore.EncodeAsDefault(element, ancestors, part);
        }

        // Pushed before calling the drawing codec so the drawing is encoded with the
        // AlternateContent element as its nearest ancestor and the atom records it; popped once
        // the atom is built.
        ancestors.Push(element);

        if (!_preAlignedElements.TryGetEncodingChar(element, out char encodingChar))
        {
            // Single requires the drawing codec to yield exactly one atom for the drawing; its
            // character is only used as a lookup key and is not emitted itself.
            var placeholderDrawingAtom = _drawingCodec.Encode(codecCore, drawing, ancestors, part).Single();
            encodingChar = GetUniqueSpecialCharacter(placeholderDrawingAtom.Value);
        }

        var atom = Atom.From(encodingChar, element, ancestors);
        ancestors.Pop();
        return new[] { atom };
    }

    public IEnumerable<IDiffElement> Decode(
        XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
    {
        return dAtoms.Select(DiffAlternateContent.From);
    }

    private char GetUniqueSpecialCharacter(char original)
    {
        // Same drawing character in, same character out: if drawing character X was first mapped
        // to Y, every later X returns Y.
        if (_alternateContentToSpecialCharacter.TryGetValue(original, out char specialCharacter))
        {
            return specialCharacter;
        }

        // A drawing character already owned by DefaultCodec takes its replacement from
        // DefaultCodec's pool; any other takes it from this codec's pool.
        char newSpecialCharacter =
            _characterManager.GetSpecialCharactersForType<DefaultCodec>().Contains(original)
                ? _characterManager.GetNextSpecialCharacter<DefaultCodec>()
                : _characterManager.GetNextSpecialCharacter<AlternateContentCodec>();

        return _alternateContentToSpecialCharacter[original] = newSpecialCharacter;
    }
}
