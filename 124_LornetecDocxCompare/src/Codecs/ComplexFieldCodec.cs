/*
 * Encodes each complex field element as one atom carrying a special character, and decodes each
 * difference atom into a complex-field diff element. That element is built from the atom's left
 * element, right element and change type. Fields whose instruction text has the same first
 * upper-case word share a character, so they compare as equal. HYPERLINK fields instead use their
 * full instruction text as the key, so different targets get different characters. The
 * key-to-character cache belongs to the codec instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Preprocessing;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs;

internal class ComplexFieldCodec : IXElementCodec
{
    private readonly SpecialCharacterManager _characterManager;
    /// <summary>
    /// Each key gets its character on first sight and reuses it afterwards.
    /// </summary>
    private readonly Dictionary<string, char> charByNameMap;
    private static readonly Regex rX;

    public ComplexFieldCodec(SpecialCharacterManager characterManager)
    {
        _characterManager = characterManager;
        charByNameMap = new Dictionary<string, char>();
    }

    public IEnumerable<Atom> Encode(
        XElementCodecCore codecCore,
        IReadOnlyXElement element,
        Stack<IReadOnlyXElement> ancestors,
        IReadOnlyDocxPart part)
    {
        Assert.That(element.Name == DR.complexField);

        // Popped only after the yield, so the stack is restored when the caller resumes
        // enumeration.
        ancestors.Push(element);
        var specialChar = AssignSpecialChar(element);
        yield return Atom.From(specialChar, element, ancestors);
        ancestors.Pop();
    }

    public IEnumerable<IDiffElement> Decode(
        XElementCodecCore codecCore,
        IEnumerable<IDifferenceAtom> dAtoms,
        int depth)
    {
        return dAtoms.Select(atom => DiffComplexField.From(atom.LeftAtom?.Element, atom.RightAtom?.Element, atom.ChangeType));
    }

    private char AssignSpecialChar(IReadOnlyXElement element)
    {
        var original = ComplexFieldTransformer.GetInstructionText(element);
        // For instruction " PAGE \* MERGEFORMAT" the core is "PAGE". Text with no upper-case word
        // gives an empty core, so all such fields share one key.
        var capitalCore = GetComplexFieldCapitalCore(original);
        var key = capitalCore == "HYPERLINK" ? original : capitalCore;
        if (charByNameMap.TryGetValue(key, out var specialChar))
        {
            return specialChar;
        }
        specialChar = _characterManager.GetNextSpecialCharacter<ComplexFieldCodec>();
        charByNameMap[key] = specialChar;
        return specialChar;
    }

    private static string GetComplexFieldCapitalCore(string x)
    {
        return rX.Match(x)
                 .Groups["core"]
                 .Value;
    }


    static ComplexFieldCodec()
    {
        // Unanchored, so the core is the first upper-case run that ends at a word boundary.
        rX = new Regex(@"\s*(?<core>[A-Z]+)\b");
    }
}
