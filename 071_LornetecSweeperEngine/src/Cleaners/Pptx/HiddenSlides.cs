/*
 * Detects and unhides hidden slides in two places: the hidden attribute on each slide entry of the
 * presentation part, and the HiddenSlides count in the extended file properties. Scan reports each
 * hidden entry by its slide path, and reports the count when it is neither blank nor "0". Clean
 * asks the policy about each hidden entry, deletes the attribute so the slide shows, and saves the
 * presentation XML only if something changed. It then handles the count separately, setting it to
 * "0" or to the replacement text.
 */
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

internal sealed class HiddenSlides : IStep
{
    private static readonly XName SlideId = XName.Get(
        "sldId",
        "http://schemas.openxmlformats.org/presentationml/2006/main");

    /// <summary>
    /// The hidden attribute is unqualified and has no namespace, unlike the relationship id below.
    /// </summary>
    private static readonly XName Hidden = XName.Get("hidden");

    private static readonly XName IdAttr = XName.Get(
        "id",
        "http://schemas.openxmlformats.org/officeDocument/2006/relationships");

    public void Scan(PresentationDocument doc, FileScanBuilder report)
    {
        var presentationPart = doc.PresentationPart;
        var xml = XmlHelpers.Load(presentationPart);

        if (xml?.Root is null || presentationPart is null)
            return;

        foreach (var path in EnumerateHidden(presentationPart, xml))
            report.Add(new MetadataEntry.HiddenSlide(path));

        var metaHiddenSlides = GetHiddenSlidesMetadata(doc);

        if (!string.IsNullOrWhiteSpace(metaHiddenSlides) && metaHiddenSlides != "0")
            report.Add(new MetadataEntry.HiddenSlide(metaHiddenSlides));
    }

    public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
    {
        var presentationPart = doc.PresentationPart;
        var xml = XmlHelpers.Load(presentationPart);

        // When the presentation part or its XML is missing, the method returns here, so the
        // extended-properties count is left alone as well.
        if (xml?.Root is null || presentationPart is null)
            return;

        var changed = false;

        foreach (var e in xml.Root.Descendants(SlideId).ToList())
        {
            var attribute = e.Attribute(Hidden);

            if (!IsEnabled(attribute))
                continue;

            var metadata = new MetadataEntry.HiddenSlide(
                GetSlidePath(presentationPart, e));
            var action = policy.GetAction(report.Path, metadata);

            switch (action)
            {
                default:
                    throw new InvalidOperationException(
                        "Unexpected action for hidden slides: " + action.GetType().Name);

                case CleaningAction.Preserve:
                    break;

                // Both actions delete the attribute, and the replacement text of StringReplace is
                // not used for a slide flag.
                case CleaningAction.Remove:
                case CleaningAction.StringReplace:
                    attribute?.Remove();
                    changed = true;
                    break;
            }

            report.Add(metadata, action);
        }

        if (changed)
            XmlHelpers.Save(presentationPart, xml);

        var extendedPart = doc.ExtendedFilePropertiesPart;
        var extendedXml = XmlHelpers.Load(extendedPart);

        if (extendedPart is null || extendedXml?.Root is null)
            return;

        // extended references the actual number of hidden slides
        var hiddenSlides = extendedXml.Root.Elements()
            .FirstOrDefault(static e => e.Name.LocalName is "HiddenSlides");

        // Unlike Scan, a count of "0" still goes to the policy and into the report. Only a missing
        // or blank element stops here.
        if (hiddenSlides is null || string.IsNullOrWhiteSpace(hiddenSlides.Value))
            return;

        var extendedMetadata = new MetadataEntry.HiddenSlide(hiddenSlides.Value);
        var extendedAction = policy.GetAction(report.Path, extendedMetadata);

        switch (extendedAction)
        {
            default:
                throw new InvalidOperationException(
                    "Unexpected action for hidden slides: " + extendedAction.GetType().Name);

            case CleaningAction.Preserve:
                break;

            case CleaningAction.Remove:
                // Remove keeps the element and writes "0" into it, so a count of "3" becomes "0".
                hiddenSlides.Value = "0";
                XmlHelpers.Save(extendedPart, extendedXml);
                break;

            case CleaningAction.StringReplace withValue:
                hiddenSlides.Value = withValue.Value;
                XmlHelpers.Save(extendedPart, extendedXml);
                break;
        }

        report.Add(extendedMetadata, extendedAction);
    }

    private static IEnumerable<string?> EnumerateHidden(
        PresentationPart presentationPart,
        XDocument xml)
    {
        foreach (var e in xml.Root!.Descendants(SlideId))
        {
            if (!IsEnabled(e.Attribute(Hidden)))
                continue;

            yield return GetSlidePath(presentationPart, e);
        }
    }

    /// <summary>
    /// Only "1" or "true" in any casing counts as hidden. A missing attribute, "0", "false" or any
    /// other text means the slide is visible.
    /// </summary>
    private static bool IsEnabled(XAttribute? a) =>
        a is not null && (a.Value == "1" || a.Value.Equals("true", StringComparison.OrdinalIgnoreCase));

    private static string? GetSlidePath(
        PresentationPart presentationPart,
        XElement slideEntry)
    {
        var id = slideEntry.Attribute(IdAttr)?.Value;

        if (string.IsNullOrEmpty(id))
            return null;

        // The r:id is resolved through the presentation part's relationships. When it names a
        // slide part, that part's package URI is returned, otherwise the raw id is returned, and a
        // missing or empty id gives null.
        return presentationPart.GetPartById(id) is SlidePart slidePart
            ? slidePart.Uri.ToString()
            : id;
    }

    private static string? GetHiddenSlidesMetadata(PresentationDocument doc)
    {
        var xml = XmlHelpers.Load(doc.ExtendedFilePropertiesPart);

        if (xml?.Root is null)
            return null;

        // The first child with the local name HiddenSlides is taken, whatever its namespace.
        var hidden = xml.Root.Elements()
            .FirstOrDefault(static e => e.Name.LocalName is "HiddenSlides");

        return hidden?.Value;
    }
}
