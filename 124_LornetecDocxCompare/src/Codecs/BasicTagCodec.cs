#nullable disable

using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs;

/// <summary>
///     Encodes simple elements (i.e. those that do not have descendants).
/// </summary>
internal class BasicTagCodec : IXElementCodec
{
    private readonly SpecialCharacterManager _characterManager;
    /// <summary>
    /// The key is the normalized XML, so elements with equal normalized XML share one character and
    /// can align.
    /// </summary>
    private readonly Dictionary<string, char> _elementHashCode2SpecialCharacter = new Dictionary<string, char>();
    private readonly XName _xName;

    public BasicTagCodec(SpecialCharacterManager characterManager, XName name)
    {
        _xName = name;
        _characterManager = characterManager;
    }

    public IEnumerable<Atom> Encode(
        XElementCodecCore codecCore, IReadOnlyXElement element, Stack<IReadOnlyXElement> ancestors,
        IReadOnlyDocxPart part)
    {
        Assert.That(element.Name == _xName, "element.Name == _xName");

        // This is an iterator, so the pop runs only when the caller asks for the next item after
        // the yield. The stack stays pushed until then.
        ancestors.Push(element);
        char c = EncodeTag(element);
        var atom = Atom.From(c, element, ancestors);
        yield return atom;
        ancestors.Pop();
    }

    public virtual IEnumerable<IDiffElement> Decode(
        XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
    {
        return dAtoms.Select(atom => DiffBasicTag.From(atom.LeftAtom?.Element, atom.RightAtom?.Element, atom.ChangeType, _xName));
    }

    /// <summary>
    ///     Get, or generate, a new special character to represent this element.
    ///     We generate this based on a mapping between the normalized XML for each type of element
    ///     such that the XML and its encoding are fixed.
    /// </summary>
    protected virtual char EncodeTag(IReadOnlyXElement element)
    {
        string hashCode = GetTagHash(element);

        if (_elementHashCode2SpecialCharacter.TryGetValue(hashCode, out char specialCharacter))
        {
            return specialCharacter;
        }

        // A new character is drawn only for normalized XML not seen before by this codec instance.
        specialCharacter = _characterManager.GetNextSpecialCharacter(GetType());
        _elementHashCode2SpecialCharacter[hashCode] = specialCharacter;
        return specialCharacter;
    }

    /// <summary>
    /// Subclasses override this to choose which differences between elements count as distinct.
    /// </summary>
    protected virtual string GetTagHash(IReadOnlyXElement element)
    {
        return ElementNormaliser.GetNormalizedXml(element);
    }
}
