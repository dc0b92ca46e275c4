/*
 * Finds external workbook links in a spreadsheet package and reports or removes them according to
 * policy. ExtractLinks gathers links from two sources: externalReference elements in the workbook
 * XML, resolved to parts through their r:id, and every workbook child part whose content type
 * marks it as an external link. Scan reports each link's label. Clean asks the policy about each
 * link, deletes its part and relationship, and strips matching externalReference elements from
 * both a separately loaded XML tree and the SDK Workbook DOM, saving each one only when it
 * changed.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

internal sealed class Links : IStep
{
    /// <summary>
    /// This is the r:id attribute that ties an externalReference element to a workbook
    /// relationship. ExtractLinks and Clean both match on it.
    /// </summary>
    private static readonly XName RAttributeName = XName.Get(
        "id",
        "http://schemas.openxmlformats.org/officeDocument/2006/relationships"
    );

    /// <summary>
    /// Because links come from two sources, a part that is both referenced and typed as an external
    /// link yields two entries.
    /// </summary>
    public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
    {
        foreach (var info in ExtractLinks(doc))
        {
            report.Add(new MetadataEntry.Links(info.Label));
        }
    }

    public void Clean(
        IPolicy policy,
        SpreadsheetDocument doc,
        FileCleaningBuilder report,
        XlsxCleaningContext ctx
    )
    {
        var workbookPart = doc.WorkbookPart;
        if (workbookPart is null)
        {
            return;
        }

        var labelsToReplace = new List<string>();
        var partsToDelete = new HashSet<OpenXmlPart>();
        // Returning here when there are no links means the workbook XML is never loaded, edited or
        // saved.
        var links = ExtractLinks(doc).ToList();
        if (links.Count == 0)
        {
            return;
        }

        // This tree is a copy that is independent of workbookPart.Workbook. Removals made on it
        // persist only through the XmlHelpers.Save call after the loop.
        var workbookXml = XmlHelpers.Load(workbookPart);
        var externalReferenceElements = workbookXml?.Root
            ?.Descendants()
            .Where(e => e.Name.LocalName == "externalReference")
            .ToList();

        var externalReferences = workbookPart.Workbook?.ExternalReferences;
        var workbookChanged = false;

        foreach (var link in links)
        {
            var metadataEntry = new MetadataEntry.Links(link.Label);
            var action = policy.GetAction(report.Path, metadataEntry);

            switch (action)
            {
                case CleaningAction.Preserve:
                    break;
                case CleaningAction.Remove:
                case CleaningAction.StringReplace:
                    // remove the part if possible
                    if (link.Part is not null && partsToDelete.Add(link.Part))
                    {
                        // HashSet.Add returns false for a part that an earlier LinkInfo already
                        // deleted. A part listed by both extraction passes is therefore deleted
                        // only once.
                        workbookPart.DeletePart(link.Part);
                    }

                    // remove the relationship id from the workbook (even if part was shared)
                    string? relationshipId = link.RelationshipId;

                    if (!string.IsNullOrWhiteSpace(relationshipId))
                    {
                        // The ids are never read back. A non-empty list only signals that the XML
                        // copy must be saved.
                        labelsToReplace.Add(relationshipId);
                        SafelyRemoveRelationship(workbookPart, relationshipId);
                    }

                    if (
                        externalReferenceElements is not null
                        && !string.IsNullOrWhiteSpace(relationshipId)
                    )
                    {
                        // The ToList call snapshots the matches before any Remove, so the query is
                        // not enumerated while the tree is being changed.
                        externalReferenceElements
                            .Where(r => r.Attribute(RAttributeName)?.Value == relationshipId)
                            .ToList()
                            .ForEach(r => r.Remove());
                    }

                    // remove the external reference node if present
                    if (externalReferences is not null && !string.IsNullOrWhiteSpace(relationshipId))
                    {
                        // This applies the same removal to the typed DOM with an ordinal id
                        // comparison. workbookChanged is set only when at least one node was
                        // actually removed.
                        var nodes = externalReferences
                            .Elements<ExternalReference>()
                            .Where(r =>
                                string.Equals(r.Id?.Value, relationshipId, StringComparison.Ordinal)
                            )
                            .ToList();

                        if (nodes.Count > 0)
                        {
                            nodes.ForEach(r => r.Remove());
                            workbookChanged = true;
                        }
                    }

                    break;
                default:
                    // Any other action aborts Clean. Report entries already added for earlier
                    // links remain.
                    throw new InvalidOperationException(
                        $"Unexpected action for links: {action.GetType().Name}"
                    );
            }

            // Every link is reported with its chosen action, including Preserve.
            report.Add(metadataEntry, action);
        }

        if (labelsToReplace.Count > 0)
        {
            // drop the externalReferences container once it has no children left
            if (workbookXml?.Root is not null)
            {
                // The container is removed only when no child elements remain. If some links were
                // preserved, it stays.
                var externalReferencesElement = workbookXml.Root.Descendants().FirstOrDefault(e => e.Name.LocalName == "externalReferences");
                if (externalReferencesElement is not null && !externalReferencesElement.HasElements)
                {
                    externalReferencesElement.Remove();
                }

                XmlHelpers.Save(workbookPart, workbookXml);
            }
        }

        // This also fires when the DOM container was already empty before cleaning, so such a
        // container is removed even when no link was acted on.
        if (externalReferences is not null && !externalReferences.HasChildren)
        {
            externalReferences.Remove();
            workbookChanged = true;
        }

        if (workbookChanged)
        {
            // The Workbook DOM is written back only when its nodes changed, which avoids
            // overwriting the part needlessly.
            workbookPart.Workbook?.Save();
        }
    }

    private static IEnumerable<LinkInfo> ExtractLinks(SpreadsheetDocument doc)
    {
        var workbookPart = doc.WorkbookPart;
        if (workbookPart is null)
        {
            return [];
        }

        var links = new List<LinkInfo>();

        var workbookXml = XmlHelpers.Load(workbookPart);
        if (workbookXml?.Root is not null)
        {
            foreach (
                var externalReferenceElement in workbookXml
                    .Root.Descendants()
                    .Where(e => e.Name.LocalName == "externalReference")
            )
            {
                var externalReferenceRs = externalReferenceElement.Attribute(RAttributeName)?.Value;
                OpenXmlPart? externalLinkPart = null;

                if (!string.IsNullOrWhiteSpace(externalReferenceRs))
                {
                    // The id is resolved by scanning the workbook's child parts. The result is
                    // null when no part carries that id, for example when it names an external
                    // target.
                    externalLinkPart = workbookPart
                        .Parts.Select(p => p.OpenXmlPart)
                        .FirstOrDefault(p => workbookPart.GetIdOfPart(p) == externalReferenceRs);
                }

                // The label falls back from the part URI to the raw id and then to a fixed text.
                // An element with no r:id and no part is still reported.
                string label = externalLinkPart?.Uri.ToString() ?? externalReferenceRs ?? "externalReference";

                links.Add(new LinkInfo(externalLinkPart, externalReferenceRs, label));
            }
        }

        // This second pass adds every externalLink-typed part regardless of the first pass, which
        // is the source of the duplicates handled in Clean.
        links.AddRange(
            workbookPart
                .Parts.Select(p => p.OpenXmlPart)
                .Where(IsExternalLinkPart)
                .Select(part => new LinkInfo(part, workbookPart.GetIdOfPart(part), part.Uri.ToString()))
        );

        return links;
    }

    /// <summary>
    /// The three listed exceptions are swallowed, so removing a missing or malformed relationship
    /// never fails the clean.
    /// </summary>
    private static void SafelyRemoveRelationship(OpenXmlPartContainer container, string relationshipId)
    {
        try
        {
            if (container.GetReferenceRelationship(relationshipId) is not null)
            {
                container.DeleteReferenceRelationship(relationshipId);
            }
        }
        catch (InvalidOperationException)
        {
            // Ignore broken or foreign-origin relationship chains.
        }
        catch (ArgumentException)
        {
            // Ignore invalid relationship identifier.
        }
        catch (KeyNotFoundException)
        {
            // Relationship is already absent.
        }
    }

    /// <summary>
    /// The content type is compared case-insensitively.
    /// </summary>
    private static bool IsExternalLinkPart(OpenXmlPart part) =>
        string.Equals(
            part.ContentType,
            "application/vnd.openxmlformats-officedocument.spreadsheetml.externalLink+xml",
            StringComparison.OrdinalIgnoreCase
        );

    /// <summary>
    /// Part is null when an id does not resolve. RelationshipId is null when the element lacks
    /// r:id.
    /// </summary>
    private sealed record LinkInfo(OpenXmlPart? Part, string? RelationshipId, string Label);
}
