/*
 * Parses the endnotes XML of one package part into an Endnotes element tree and keeps a dictionary
 * from id to endnote beside it, so lookups by id never walk the tree. Adding and removing update
 * both the dictionary and the tree, and Flush writes the tree back into the part, so edits reach
 * the package only once Flush runs. Enumeration yields the dictionary's values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Opc;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.Notes;

public class EndnotesPart : IEnumerable<Endnote>
{
    readonly OpcPart part;
    readonly IModelPartContext context;
    readonly Endnotes endnotes;
    readonly Dictionary<EndnoteId, Endnote> endnoteMap;

    internal EndnotesPart(OpcPart part)
    {
        this.part = part;
        context = ModelPartContext.FromOpc(part);
        // A part with no parsable content yields an empty Endnotes, so later adds still have a
        // tree to attach to.
        endnotes = (Endnotes?)ContentPartParser.Parse(context) ?? new Endnotes();
        endnoteMap = endnotes.Elements<Endnote>().ToDictionaryIgnoringDoubles(endnote => endnote.Id);
    }

    public EndnoteId GetAvailableEndnoteId()
    {
        // One above the highest id in use, e.g. ids 0, 1 and 5 give 6; gaps are never reused.
        return EndnoteId.From((endnoteMap.Keys.Max(endnote => endnote.Id)) + 1);
    }

    public Endnote GetEndnote(EndnoteId id)
    {
        return this.endnoteMap[id];
    }

    public bool TryGetEndnote(EndnoteId id, [NotNullWhen(returnValue: true)] out Endnote? endnote)
    {
        return this.endnoteMap.TryGetValue(id, out endnote);
    }

    public void AddEndnote(Endnote endnote)
    {
        // Dictionary.Add throws on a duplicate id before the tree is touched, so the two
        // collections stay in step.
        this.endnoteMap.Add(endnote.Id, endnote);
        this.endnotes.Add(endnote);
    }

    public void RemoveEndnote(EndnoteId id)
    {
        // An unknown id throws from the indexer, leaving both collections unchanged.
        this.endnoteMap[id].Remove();
        this.endnoteMap.Remove(id);
    }

    internal void Flush()
    {
        ModelPackage.ReplaceXml(this.part, ContentPartParser.Serialize(this.endnotes, this.context));
    }

    #region IEnumerable implementation

    public IEnumerator<Endnote> GetEnumerator() => this.endnoteMap.Values.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    #endregion
}
