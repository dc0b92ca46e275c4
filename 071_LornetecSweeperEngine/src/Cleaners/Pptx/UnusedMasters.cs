/*
 * Finds slide masters where no layout is used by any slide, and removes them when the policy
 * allows. GetUnused collects the layouts referenced by slides and selects masters that own none of
 * them. It always leaves one master when every master is unused. Clean loads the presentation XML
 * once. For each removed master it drops the sldMasterId entry from that XML and deletes the part.
 * It saves the XML only if something was removed.
 */
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Xml;
using DocumentFormat.OpenXml.Packaging;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

internal sealed class UnusedMasters : IStep
{
    /// <summary>
    /// These are the qualified names of a master-list entry and of its relationship-id attribute in
    /// presentation.xml.
    /// </summary>
    private static readonly XName SldMaster = XName.Get("sldMasterId", "http://schemas.openxmlformats.org/presentationml/2006/main");
    private static readonly XName Rid       = XName.Get("id",          "http://schemas.openxmlformats.org/officeDocument/2006/relationships");

    public void Scan(PresentationDocument doc, FileScanBuilder report)
    {
        foreach (var master in GetUnused(doc))
            report.Add(new MetadataEntry.UnusedMaster(master.Uri?.ToString()));
    }

    public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
    {
        var presentationPart = doc.PresentationPart;
        var xml = XmlHelpers.Load(presentationPart);
        // Without a presentation part or a parsed root there is nothing to edit, so nothing is
        // reported.
        if (presentationPart is null || xml?.Root is null)
            return;

        var anyRemoved = false;
        // The unused set is snapshotted because parts are deleted inside the loop.
        foreach (var unused in GetUnused(doc).ToList())
        {
            var entry = new MetadataEntry.UnusedMaster(unused.Uri?.ToString());
            var action = policy.GetAction(report.Path, entry);
            switch (action)
            {
                case CleaningAction.Preserve:
                    break;
                case CleaningAction.Remove:
                case CleaningAction.StringReplace:
                    // The reference must go first, because GetIdOfPart needs the relationship that
                    // DeletePart removes.
                    RemoveReference(xml, presentationPart, unused);
                    presentationPart.DeletePart(unused);
                    anyRemoved = true;
                    break;
                default:
                    throw new InvalidOperationException("Unexpected action for unused masters: " + action.GetType().Name);
            }
            report.Add(entry, action);
        }

        // The XML is written back only if an entry was actually removed, so preserved-only runs
        // leave presentation.xml untouched.
        if (anyRemoved)
            XmlHelpers.Save(presentationPart, xml);
    }

    private static IEnumerable<SlideMasterPart> GetUnused(PresentationDocument doc)
    {
        var presentationPart = doc.PresentationPart;
        if (presentationPart is null)
            return Enumerable.Empty<SlideMasterPart>();

        // Slides with no layout part are skipped. Each remaining layout appears once in the set.
        var usedLayouts = new HashSet<SlideLayoutPart>(
            presentationPart.SlideParts.Select(part => part.SlideLayoutPart).Where(part => part is not null)!);

        var masters = presentationPart.SlideMasterParts.ToList();
        // For example, if master A has a layout used by a slide and master B's layouts are all
        // unused, only B is selected.
        var unused = masters
            .Where(master => !master.SlideLayoutParts.Any(layout => usedLayouts.Contains(layout)))
            .ToList();

        // A presentation must keep at least one master, so the first one stays when none is used.
        return unused.Count == masters.Count ? unused.Skip(1) : unused;
    }

    private static void RemoveReference(XDocument document, PresentationPart presentationPart, SlideMasterPart master)
    {
        var rid = presentationPart.GetIdOfPart(master);
        if (string.IsNullOrWhiteSpace(rid))
            return;

        // Every sldMasterId element whose relationship id matches is removed, not just the first.
        var matches = document.Root?
            .Descendants(SldMaster)
            .Where(e => e.Attribute(Rid)?.Value == rid)
            .ToList();

        // This returns when the root is missing or no element matched.
        if (matches is not { Count: not 0 })
            return;

        foreach (var element in matches)
            element.Remove();
    }
}
