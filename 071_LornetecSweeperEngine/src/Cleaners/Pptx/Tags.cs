/*
 * Reports and cleans custom tags stored in tag parts that the presentation part and each slide
 * part reference through relationship ids. Scan and Clean walk the same lazy enumeration,
 * presentation tags first and then slide tags. Clean asks the policy for an action per tag, edits
 * the tag element in its loaded XML tree, and writes that tree back to its part unless the action
 * is Preserve.
 */
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Xml;
using DocumentFormat.OpenXml.Packaging;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

internal sealed class Tags : IStep
{
    public void Scan(PresentationDocument doc, FileScanBuilder report)
    {
        // Tags in presentation.xml
        foreach (var tag in GetTags(doc))
        {
            report.Add(new MetadataEntry.PresentationTag(tag.Name, tag.Value));
        }

        // Tags in slides
        foreach (var tag in GetSlideTags(doc))
        {
            report.Add(new MetadataEntry.SlideTag(tag.Name, tag.Value));
        }
    }

    /// <summary>
    /// Tags in one tag part share one loaded XDocument, so each save writes that part with all
    /// edits made to it so far.
    /// </summary>
    public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
    {
        // Clean from presentation.xml
        foreach (var (part, xdoc, tagInfo) in GetTagsInternal(doc, isSlide: false))
        {
            var result = new MetadataEntry.PresentationTag(tagInfo.Name, tagInfo.Value);
            var action = policy.GetAction(report.Path, result);
            HandleCleaningAction(tagInfo.Element, action);
            report.Add(result, action);

            // Preserve leaves the tree unchanged, so there is nothing to write back for that tag.
            if (action is not CleaningAction.Preserve)
            {
                XmlHelpers.Save(part, xdoc);
            }
        }

        // Clean from slides
        foreach (var (part, xdoc, tagInfo) in GetTagsInternal(doc, isSlide: true))
        {
            var result = new MetadataEntry.SlideTag(tagInfo.Name, tagInfo.Value);
            var action = policy.GetAction(report.Path, result);
            HandleCleaningAction(tagInfo.Element, action);
            report.Add(result, action);

            if (action is not CleaningAction.Preserve)
            {
                XmlHelpers.Save(part, xdoc);
            }
        }
    }

    /// <summary>
    /// Remove deletes the whole tag element, while StringReplace rewrites only its val attribute
    /// and keeps the name.
    /// </summary>
    private static void HandleCleaningAction(XElement element, CleaningAction action)
    {
        switch (action)
        {
            case CleaningAction.Preserve:
                return;

            case CleaningAction.Remove:
                element.Remove();
                return;

            case CleaningAction.StringReplace sr:
                element.SetAttributeValue("val", sr.Value);
                return;
        }

        // Any CleaningAction subtype not handled above ends here and aborts cleaning.
        throw new InvalidOperationException("Unexpected clean action: " + action.GetType().Name);
    }

    private static IEnumerable<TagInfo> GetTags(PresentationDocument doc)
    {
        return GetTagsInternal(doc, isSlide: false).Select(t => t.ti);
    }

    private static IEnumerable<TagInfo> GetSlideTags(PresentationDocument doc)
    {
        return GetTagsInternal(doc, isSlide: true).Select(t => t.ti);
    }

    /// <summary>
    /// With isSlide false, only the presentation part is searched; with true, each slide part is
    /// searched, and a missing presentation part yields nothing.
    /// </summary>
    private static IEnumerable<(OpenXmlPart part, XDocument xdoc, TagInfo ti)> GetTagsInternal(PresentationDocument doc, bool isSlide)
    {
        if (!isSlide)
        {
            var presentationPart = doc.PresentationPart;
            if (presentationPart == null) yield break;

            foreach (var item in GetTagsFromContainer(presentationPart, presentationPart))
            {
                yield return item;
            }
        }
        else
        {
            foreach (var slidePart in doc.PresentationPart?.SlideParts ?? [])
            {
                foreach (var item in GetTagsFromContainer(slidePart, slidePart))
                {
                    yield return item;
                }
            }
        }
    }

    private static IEnumerable<(OpenXmlPart part, XDocument xdoc, TagInfo ti)> GetTagsFromContainer(OpenXmlPart partContainer, OpenXmlPartContainer relationshipContainer)
    {
        var xdoc = XmlHelpers.Load(partContainer);
        if (xdoc?.Root == null) yield break;

        // Collects the relationship id from every element named tags anywhere in the container
        // part, matching by local name so the namespace prefix does not matter. Blank or missing
        // ids are dropped.
        var tagIds = xdoc.Root.Descendants()
            .Where(e => e.Name.LocalName == "tags")
            .Select(e => e.Attributes().FirstOrDefault(a => a.Name.LocalName == "id")?.Value)
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .ToList();

        foreach (var id in tagIds)
        {
            // Each id is resolved against the relationship container, which both callers pass as
            // the same part whose XML held the id.
            var part = relationshipContainer.GetPartById(id!);
            var doc2 = XmlHelpers.Load(part);
            if (doc2?.Root == null) continue;

            // The ToList snapshot lets Clean remove tag elements while this loop is still
            // yielding, which a live Descendants enumeration would not tolerate.
            foreach (var element in doc2.Root.Descendants().Where(e => e.Name.LocalName == "tag").ToList())
            {
                var name = element.Attribute("name")?.Value ?? string.Empty;
                var value = element.Attribute("val")?.Value;

                // A tag is skipped only when both name and value are blank; a tag with a name but
                // no val is still reported, with a null Value.
                if (string.IsNullOrWhiteSpace(name) && string.IsNullOrWhiteSpace(value)) continue;

                yield return (part, doc2, new TagInfo(element, name, value));
            }
        }
    }

    /// <summary>
    /// Keeps the live XElement so a cleaning action changes the tree that is later saved.
    /// </summary>
    private sealed record TagInfo(XElement Element, string Name, string? Value);
}
