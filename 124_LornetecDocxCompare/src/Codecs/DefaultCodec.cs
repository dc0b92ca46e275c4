using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs;

/// <summary>
/// This codec receives all unclassified XElements i.e. elements which have no specific compare rules.
/// All preprocessed atoms are encoded with a unique character based on their whole xml (comparison with itself will yield no difference).
/// All post processed atoms are decoded to <see cref="DiffElements.DefaultElement"/>.
/// </summary>
internal class DefaultCodec : IXElementCodec
{
    private readonly SpecialCharacterManager _characterManager;
    private readonly Dictionary<string, char> catchAllMap;

    public DefaultCodec(SpecialCharacterManager characterManager)
    {
        _characterManager = characterManager;
        catchAllMap = new Dictionary<string, char>();
    }

    public IEnumerable<Atom> Encode(
        XElementCodecCore codecCore,
        IReadOnlyXElement element,
        Stack<IReadOnlyXElement> ancestors,
        IReadOnlyDocxPart part
    )
    {
        var specialChar = AssignSpecialChar(element);
        // A placeholder ancestor is pushed in place of the element itself and popped after the
        // atom is built.
        ancestors.Push(new XElement(DR.ignored, new XAttribute(DR.uuid, "")));
        yield return Atom.From(specialChar, element, ancestors);
        ancestors.Pop();
    }

    public IEnumerable<IDiffElement> Decode(
        XElementCodecCore codecCore,
        IEnumerable<IDifferenceAtom> dAtoms,
        int depth
    )
    {
        return dAtoms.Select(DefaultElement.From);
    }

    private char AssignSpecialChar(IReadOnlyXElement element)
    {
        // Keyed on the normalized XML, so equal content in either document maps to the same symbol
        // and differing content gets a new one.
        var normalizedXml = ElementNormaliser.GetNormalizedXml(element);
        if (catchAllMap.TryGetValue(normalizedXml, out var specialChar))
        {
            return specialChar;
        }
        // A new symbol is taken only for XML not seen before by this instance.
        specialChar = _characterManager.GetNextSpecialCharacter<DefaultCodec>();
        catchAllMap[normalizedXml] = specialChar;
        return specialChar;
    }
}
