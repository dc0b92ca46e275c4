/*
 * Finds p14:media elements on each slide whose r:embed or r:link relationship points to a data
 * part with a video/ or audio/ content type, then reports or removes them. GetMediaInfo walks the
 * slides lazily and yields one record per matching element. Scan adds one metadata entry per
 * element, while Clean groups elements by data part URI so the policy is asked once per media
 * file. Removal strips the elements from the slide XML, saves that XML to the slide, and then
 * deletes the relationships those elements used.
 */
using System.Collections.Generic;
using System.Linq;

using Lornetec.Xml;

using DocumentFormat.OpenXml.Packaging;

using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

/// <summary>
/// Removes audio or video files related to the <see cref="PresentationDocument" /> object.
/// </summary>
internal sealed class MediaFiles(MediaType mediaType)
    : IStep
{
    // p14 namespace (PowerPoint 2010 extensions)
    private static readonly XNamespace p14 = "http://schemas.microsoft.com/office/powerpoint/2010/main";
    private static readonly XNamespace r = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

    // p14:media element
    private static readonly XName MediaExtension = p14 + "media";

    // r:embed attribute (target relationship ID)
    private static readonly XName Embed = r + "embed";

    // r:link attribute (alternate target relationship ID)
    private static readonly XName Link = r + "link";

    private readonly MediaType _mediaType = mediaType;
    /// <summary>
    /// Any MediaType other than Video or Audio throws here during construction, so the default
    /// branch in GetMetadataEntry is never reached through this constructor.
    /// </summary>
    private readonly string _expectedContentTypePrefix
        = mediaType switch
        {
            MediaType.Video => "video/",
            MediaType.Audio => "audio/",
            _ => throw new System.ArgumentOutOfRangeException(
                nameof(mediaType),
                mediaType,
                "Unsupported media type")
        };

    /// <summary>
    /// Enumerates all media files that match the target <see cref="_mediaType" />.
    /// </summary>
    private IEnumerable<MediaInfo> GetMediaInfo(PresentationDocument doc)
    {
        foreach (SlidePart slide in doc.PresentationPart?.SlideParts ?? Enumerable.Empty<SlidePart>())
        {
            // Slides whose XML cannot be loaded or has no root element are skipped rather than
            // failing the whole document.
            XDocument? xml = XmlHelpers.Load(slide);
            if (xml?.Root is null)
            {
                continue;
            }

            // Keyed by relationship Id and limited to data parts of the wanted kind; for example,
            // an embed pointing at an image/png part is absent here, so its element is not
            // matched.
            Dictionary<string, DataPart> refRels
                = slide.DataPartReferenceRelationships
                    .Where(TargetsMediaFile)
                    .ToDictionary(rel => rel.Id, rel => rel.DataPart);

            IEnumerable<XElement> mediaElems = xml.Root.Descendants(MediaExtension);
            foreach (XElement mediaElem in mediaElems)
            {
                string? embedId = mediaElem.Attribute(Embed)?.Value;
                string? linkId = mediaElem.Attribute(Link)?.Value;

                DataPart? dataPart = null;
                string? dataPartUri = null;
                string? relationshipId = null;
                // The embed relationship wins; the link is used only when there is no embed
                // attribute or its Id does not resolve to a matching part.
                if (embedId is not null && refRels.TryGetValue(embedId, out DataPart? dataPartEmbed))
                {
                    dataPart = dataPartEmbed;
                    dataPartUri = dataPartEmbed?.Uri.ToString();
                    relationshipId = embedId;
                }
                else if (linkId is not null && refRels.TryGetValue(linkId, out DataPart? dataPartLink))
                {
                    dataPart = dataPartLink;
                    dataPartUri = dataPartLink?.Uri.ToString();
                    relationshipId = linkId;
                }

                if (dataPart is null)
                {
                    // no known media type references/relationships in this element
                    continue;
                }

                // Falls back to the slide URI when the data part URI is null, so every record has
                // a non-null label for reporting and grouping.
                string label = dataPartUri ?? slide.Uri.ToString();
                yield return new MediaInfo(
                    SlidePart: slide,
                    Xml: xml,
                    MediaElement: mediaElem,
                    RelationshipId: relationshipId,
                    DataPart: dataPart,
                    DataPartUri: dataPartUri,
                    Label: label);
            }
        }
    }

    private bool TargetsMediaFile(DataPartReferenceRelationship rel)
        => rel.DataPart is not null && IsExpectedMediaContentType(rel.DataPart.ContentType);

    /// <summary>
    /// The match is a case-insensitive prefix test, so "Video/mp4" matches the "video/" prefix.
    /// </summary>
    private bool IsExpectedMediaContentType(string contentType)
        => contentType.StartsWith(_expectedContentTypePrefix, System.StringComparison.OrdinalIgnoreCase);

    private MetadataEntry GetMetadataEntry(string label)
    {
        return _mediaType switch
        {
            MediaType.Video => new MetadataEntry.VideoFiles(label),
            MediaType.Audio => new MetadataEntry.AudioFiles(label),

            _ => throw new System.InvalidOperationException($"Unsupported media type: {_mediaType}")
        };
    }

    public void Scan(PresentationDocument doc, FileScanBuilder report)
    {
        foreach (MediaInfo media in GetMediaInfo(doc))
        {
            report.Add(GetMetadataEntry(media.Label));
        }
    }

    public void Clean(
        IPolicy policy,
        PresentationDocument doc,
        FileCleaningBuilder report)
    {
        // The whole list is collected before any element is removed, which also allows an early
        // return when nothing matches.
        List<MediaInfo> mediaItems = [.. GetMediaInfo(doc)];
        if (mediaItems.Count == 0)
        {
            // nothing to clean
            return;
        }

        // Two slides that both embed /ppt/media/media1.mp4 form one group, giving one policy query
        // and one report entry for that file.
        foreach (var group in mediaItems.GroupBy(m => m.DataPartUri ?? m.Label))
        {
            MediaInfo first = group.First();
            MetadataEntry media = GetMetadataEntry(first.Label);
            // The policy decision is taken from the first item's label and then applies to every
            // element in the group.
            CleaningAction action = policy.GetAction(report.Path, media);

            switch (action)
            {
                case CleaningAction.Preserve:
                    // don't do anything else
                    break;

                case CleaningAction.Remove:
                case CleaningAction.StringReplace:
                    // CleanAction=='StringReplace' is unlikely & expected to be treated as a Remove operation
                    RemoveGroup([.. group]);
                    break;

                default:
                    throw new System.InvalidOperationException("Unexpected clean action: " + action.GetType().Name);
            }

            // The entry is reported for every action, including Preserve.
            report.Add(media, action);
        }
    }

    private static void RemoveGroup(List<MediaInfo> group)
    {
        // Items from one slide share the XDocument loaded for that slide in GetMediaInfo, so
        // grouping by slide saves each document once after all its elements are removed.
        foreach (var slideGroup in group.GroupBy(m => m.SlidePart))
        {
            SlidePart slide = slideGroup.Key;
            // A set, because several elements on the same slide can use the same relationship Id.
            var relIdsToRemove = new HashSet<string>();
            foreach (MediaInfo media in slideGroup)
            {
                media.MediaElement.Remove();

                if (!string.IsNullOrWhiteSpace(media.RelationshipId))
                {
                    relIdsToRemove.Add(media.RelationshipId!);
                }
            }

            // The XML is saved before the relationships are deleted, so the saved slide no longer
            // refers to Ids that are about to disappear.
            XmlHelpers.Save(slide, slideGroup.First().Xml);
            foreach (string relId in relIdsToRemove)
            {
                XmlHelpers.TryDeleteReferenceRelationship(slide, relId);
            }
        }
    }

    /// <summary>
    /// Keeps the slide, its loaded XML and the matched element together so that removal can edit
    /// and save the same document that was scanned.
    /// </summary>
    private sealed record MediaInfo(
        SlidePart SlidePart,
        XDocument Xml,
        XElement MediaElement,
        string? RelationshipId,
        DataPart DataPart,
        string? DataPartUri,
        string Label);
}
