/*
 * Pairs tracked-move wrappers in a body through a private helper attribute and brackets both sides
 * of each complete move with range start and end markers. Apply finds and groups the tagged
 * wrappers by move id, InsertRangeMarkers adds the markers for each side, and the helper attribute
 * is then stripped from every tagged element.
 */
namespace Lornetec.Docx.Compare.LayoutAgnostic;

using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

internal static class LayoutAgnosticMoveRangeMarker
{
    private static readonly XNamespace LaMoveNamespace = "urn:lornetec:la-move";
    public static readonly XName MoveIdAttribute = LaMoveNamespace + "id";

    public static void Apply(XElement body, DocxCompareConfigHelper configHelper)
    {
        // The list is built before any marker is inserted, so new markers are never revisited;
        // Descendants yields document order, and GroupBy keeps that order within each group.
        List<XElement> tagged = body.Descendants()
            .Where(element => element.Attribute(MoveIdAttribute) != null)
            .ToList();
        if (tagged.Count == 0)
        {
            return;
        }
        foreach (IGrouping<string, XElement> group in tagged.GroupBy(wrapper => wrapper.Attribute(MoveIdAttribute)!.Value))
        {
            string name = "move" + group.Key;
            List<XElement> from = group.Where(w => w.Name == XNames.W.moveFrom).ToList();
            List<XElement> to = group.Where(w => w.Name == XNames.W.moveTo).ToList();
            // A move with only one side, such as an id found only on moveFrom wrappers, gets no
            // markers, but its attribute is still removed below.
            if (from.Count == 0 || to.Count == 0)
            {
                continue;
            }
            InsertRangeMarkers(from, XNames.W.moveFromRangeStart, XNames.W.moveFromRangeEnd, name, configHelper);
            InsertRangeMarkers(to, XNames.W.moveToRangeStart, XNames.W.moveToRangeEnd, name, configHelper);
        }
        // Remove the helper attribute so it never reaches OOXML serialisation
        foreach (XElement tracked in tagged)
        {
            tracked.Attribute(MoveIdAttribute)!.Remove();
        }
    }

    private static void InsertRangeMarkers(IReadOnlyList<XElement> wrappers, XName start, XName end, string name, DocxCompareConfigHelper configHelper)
    {
        if (wrappers.Count == 0)
        {
            return;
        }
        // Use the compare helper's id allocator; the start and end markers share the same id
        RevisionId id = configHelper.NextRevisionId();
        // wrappers[0] and wrappers[^1] are the first and last wrappers in document order, so one
        // start/end pair spans every wrapper of that side and anything between them.
        wrappers[0].AddBeforeSelf(new XElement(start, configHelper.GetRevisionAttributes(id), new XAttribute(XNames.W.name, name)));
        wrappers[^1].AddAfterSelf(new XElement(end, new XAttribute(XNames.W.id, id)));
    }
}
