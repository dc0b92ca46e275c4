/*
 * Parses LISTNUM field instructions into a level, a start value and an argument, and builds the
 * extra numbering definitions that implicit numbering needs. When ImplicitNumberingDefinitions is
 * constructed, it reserves one new abstract numbering id and three num ids above those already in
 * the document. Further num ids are handed out per abstract id on request. AddToNumberingPart then
 * writes everything into a copy of the numbering part. Only ids allocated before that call are
 * emitted, so it should come after the last GetNextNumIdForAbstractNumId.
 */
using System.Diagnostics.Contracts;
using System.Globalization;
using Lornetec.Docx.Common.Utilities;
using Lornetec.Docx.Model;
using Lornetec.Docx.Format.Templates;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Format;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
using Lornetec.Opc;
using Lornetec.Compare.Common;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

internal record ListNumInstruction
{
    public string? Arg { get; private init; }
    public int? Level { get; private init; }
    public int? Start { get; private init; }

    /// <summary>
    /// Asserts that instrText starts with LISTNUM. Switches other than l and s are skipped, as are
    /// values that don't parse as integers, and when several plain arguments follow, the last one
    /// wins.
    /// </summary>
    public static ListNumInstruction Parse(string instrText)
    {
        using var tokens = new InstrTextTokenizer(instrText);

        Assert.That(tokens.MoveNext());
        Assert.That(
            tokens.Current is InstrTextToken.Arg { Text: string instrName } &&
            instrName.EqualIgnoringCase("LISTNUM"));

        int? level = null;
        int? start = null;
        string? arg = null;

        while (tokens.MoveNext())
        {
            switch (tokens.Current)
            {
                case InstrTextToken.Switch { Flag: 'l', Text: not null } levelToken:
                    if (int.TryParse(levelToken.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var levelValue))
                    {
                        // Level 0 maps to 1, a negative level leaves any earlier value in place,
                        // and a positive level is taken as is; for example "\l 0 \l -3" yields 1.
                        level = levelValue <= 0 ? (levelValue == 0 ? 1 : level) : levelValue;
                    }
                    break;
                case InstrTextToken.Switch { Flag: 's', Text: not null } startToken:
                    if (int.TryParse(startToken.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var startValue))
                    {
                        // Start is kept with any sign, unlike level.
                        start = startValue;
                    }
                    break;
                case InstrTextToken.Arg { Text: not null } argToken:
                    arg = argToken.Text;
                    break;
            }
        }

        return new ListNumInstruction { Start = start, Level = level, Arg = arg };
    }
}

internal class ImplicitNumberingDefinitions
{
    private readonly XElement _abstractNumElement;
    private readonly XElement _numNumberingElement;
    private readonly XElement _numOutlineDefaultElement;
    private readonly XElement _numLegalDefaultElement;
    private readonly string _newAbstractNumId;
    private readonly string _numberValueNumId;
    private readonly string _outlineDefaultNumId;
    private readonly string _legalDefaultNumId;
    private int _numIdEnumerator;
    /// <summary>
    /// Pairs of a source abstractNumId and the extra numId allocated for it, in allocation order
    /// and searched linearly.
    /// </summary>
    private readonly List<(string abstractNumId, string numId)> _nextNumIds = new();

    public string NumberValueNumId => _numberValueNumId;
    public string OutlineDefaultNumId => _outlineDefaultNumId;
    public string LegalDefaultNumId => _legalDefaultNumId;

    /// <summary>
    /// Matches the three fixed ids plus every id handed out by GetNextNumIdForAbstractNumId so far.
    /// </summary>
    public bool IsImplicitNumId(string numId)
    {
        return numId.IsAnyOf(NumberValueNumId, OutlineDefaultNumId, LegalDefaultNumId) ||
               _nextNumIds.Any(p => p.numId == numId);
    }

    public ImplicitNumberingDefinitions(DocxDocument document)
    {
        _abstractNumElement = DefaultTemplates.AbstractNum.GetXElement();
        _numNumberingElement = DefaultTemplates.NumNumberValue.GetXElement();
        _numOutlineDefaultElement = DefaultTemplates.NumOutlineDefault.GetXElement();
        _numLegalDefaultElement = DefaultTemplates.NumLegalDefault.GetXElement();

        // Make sure that these new numIds don't conflict
        var maxAbstractNumId = document.MainDocxPart.AbstractNumberingDefinitions.Keys
            .Select(s => int.Parse(s, CultureInfo.InvariantCulture))
            .MaxOrDefault() ?? 0;
        // Every existing id must parse as an integer or int.Parse throws; with no definitions the
        // maximum defaults to 0, so the new abstract id is 1.
        _newAbstractNumId = (maxAbstractNumId + 1).ToString(CultureInfo.InvariantCulture);
        // The enumerator starts at the largest existing numId and each allocation pre-increments
        // it, so with numIds up to 5 the three defaults become 6, 7 and 8.
        _numIdEnumerator = document.MainDocxPart.NumberingDefinitions.Keys
            .Select(s => int.Parse(s, CultureInfo.InvariantCulture))
            .MaxOrDefault() ?? 0;
        _numberValueNumId = (++_numIdEnumerator).ToString(CultureInfo.InvariantCulture);
        _outlineDefaultNumId = (++_numIdEnumerator).ToString(CultureInfo.InvariantCulture);
        _legalDefaultNumId = (++_numIdEnumerator).ToString(CultureInfo.InvariantCulture);

        _abstractNumElement.Add(new XAttribute(XNames.W.abstractNumId, _newAbstractNumId));
        // Seeds the manager with the distinct nsids of the existing abstract definitions so the
        // template's nsid is checked against them and replaced if needed.
        var stringIdManager = new StringIdManager();
        stringIdManager.AddRange(
            document.MainDocxPart.AbstractNumberingDefinitions.Values
                .Select(tagNumberingDefinition => tagNumberingDefinition.Nsid).WhereNotNull().Distinct());
        var nsidAttribute = _abstractNumElement.Element(XNames.W.nsid).AssertNotNull().Attribute(XNames.W.val).AssertNotNull();
        nsidAttribute.Value = stringIdManager.UpdateIdIfNeeded(nsidAttribute.Value);
        _numNumberingElement.Add(new XAttribute(XNames.W.numId, _numberValueNumId));
        _numOutlineDefaultElement.Add(new XAttribute(XNames.W.numId, _outlineDefaultNumId));
        _numLegalDefaultElement.Add(new XAttribute(XNames.W.numId, _legalDefaultNumId));
        // One element instance serves all three nums: LINQ to XML clones content that already has
        // a parent, so each num gets its own copy.
        var abstractNumIdElement = new XElement(XNames.W.abstractNumId, new XAttribute(XNames.W.val, _newAbstractNumId));
        _numNumberingElement.AddFirst(abstractNumIdElement);
        _numOutlineDefaultElement.AddFirst(abstractNumIdElement);
        _numLegalDefaultElement.AddFirst(abstractNumIdElement);
    }

    /// <summary>
    /// Returns the id already given to this abstractNumId, otherwise allocates the next number
    /// after the defaults; with defaults 6 to 8, the first request gets 9 and repeating it returns
    /// 9 again.
    /// </summary>
    public string GetNextNumIdForAbstractNumId(string abstractNumId)
    {
        foreach (var (aNumId, nNumId) in _nextNumIds)
        {
            if (aNumId ==  abstractNumId) return nNumId;
        }

        var numId = (++_numIdEnumerator).ToString(CultureInfo.InvariantCulture);
        _nextNumIds.Add((abstractNumId, numId));

        return numId;
    }

    public void AddToNumberingPart(DocxDocument document)
    {
        // When the document has no numbering part, a default one is created and then looked up by
        // its id.
        IReadOnlyDocxPart? numberingPart = document.MainDocxPart.NumberingDefinitionsPart;
        if (numberingPart == null)
        {
            var numberingPartId = document.MainDocxPart.AddDefaultNumberingDefinitionsPart();
            numberingPart = document.MainDocxPart.GetPartById(numberingPartId);
        }

        // Works on a clone of the root and passes it to AddOrReplaceNumberingDefinitionsPart
        // instead of changing the part's tree in place.
        var numberingPartXRoot = numberingPart.XRoot.AssertNotNull().Clone();
        // The abstract definition goes first because the numbering schema lists abstractNum
        // elements before num elements.
        numberingPartXRoot.AddFirst(_abstractNumElement);
        numberingPartXRoot.Add(_numNumberingElement);
        numberingPartXRoot.Add(_numOutlineDefaultElement);
        numberingPartXRoot.Add(_numLegalDefaultElement);

        // Each mapped num points at the document's own abstract definition, not at the new one.
        foreach (var (aNumId, nNumId) in _nextNumIds)
        {
            numberingPartXRoot.Add(new XElement(XNames.W.num,
                new XAttribute(XNames.W.numId, nNumId),
                new XElement(XNames.W.abstractNumId,
                    new XAttribute(XNames.W.val, aNumId))
            ));
        }

        document.MainDocxPart.AddOrReplaceNumberingDefinitionsPart(numberingPartXRoot);
    }
}
