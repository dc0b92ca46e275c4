/*
 * Finds and strips thumbnail images from a spreadsheet package in two passes: first the parts the
 * SDK exposes as ThumbnailPart, then package-level relationships of the thumbnail relationship
 * type, reached through the underlying System.IO.Packaging Package. Scan adds one report entry for
 * each part and each relationship found. Clean asks the policy for an action on each one and
 * records it. Preserve leaves things as they are, Remove and StringReplace both delete, and any
 * other action throws.
 */
using System.IO.Packaging;
using System.Linq;
using System.Reflection;

using DocumentFormat.OpenXml.Packaging;

using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

/// <summary>
/// XLSX thumbnail step, removing thumbnail image parts/relationships.
/// </summary>
internal sealed class Thumbnails : IStep
{
    public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
    {
        foreach (ThumbnailPart _ in doc.GetPartsOfType<ThumbnailPart>())
        {
            report.Add(new MetadataEntry.Thumbnail("Thumbnail image present"));
        }

        foreach (PackageRelationship rel in GetThumbnailRelationships(doc))
        {
            report.Add(new MetadataEntry.Thumbnail("Thumbnail image present"));
        }
    }

    public void Clean(IPolicy policy, SpreadsheetDocument doc, FileCleaningBuilder report, XlsxCleaningContext ctx)
    {
        // ToList takes a snapshot of the parts, so DeletePart does not change the collection being
        // walked.
        foreach (ThumbnailPart part in doc.GetPartsOfType<ThumbnailPart>().ToList())
        {
            MetadataEntry.Thumbnail entry = new("Thumbnail image present");
            CleaningAction action = policy.GetAction(report.Path, entry);

            if (action is CleaningAction.Preserve)
            {
                // Preserve leaves the part untouched
            }
            else if (action is CleaningAction.Remove || action is CleaningAction.StringReplace)
            {
                // StringReplace is handled the same as Remove here, and the whole part is deleted.
                doc.DeletePart(part);
            }
            else
            {
                throw new System.InvalidOperationException($"Unexpected action for thumbnails: {action.GetType().Name}");
            }

            report.Add(entry, action);
        }

        // The relationships are snapshotted for the same reason, since deleting them alters the
        // package's relationship set.
        foreach (PackageRelationship rel in GetThumbnailRelationships(doc).ToList())
        {
            MetadataEntry.Thumbnail entry = new("Thumbnail image present");
            CleaningAction action = policy.GetAction(report.Path, entry);

            if (action is CleaningAction.Preserve)
            {
                // Preserve leaves the part untouched
            }
            else if (action is CleaningAction.Remove || action is CleaningAction.StringReplace)
            {
                // When no package can be obtained, nothing is deleted, but the entry is still
                // reported with the chosen action.
                Package? package = GetPackage(doc);
                if (package is not null)
                {
                    package.DeleteRelationship(rel.Id);
                    // The relationship is removed first, and its target is deleted only if a part
                    // exists at that URI.
                    if (package.PartExists(rel.TargetUri))
                    {
                        package.DeletePart(rel.TargetUri);
                    }
                }
            }
            else
            {
                throw new System.InvalidOperationException($"Unexpected action for thumbnails: {action.GetType().Name}");
            }

            report.Add(entry, action);
        }
    }

    private static Package? GetPackage(OpenXmlPackage package)
    {
        // The Package is read by reflection on a public instance property named Package. A missing
        // property, or a value of another type, gives null.
        PropertyInfo? packageProperty = typeof(OpenXmlPackage).GetProperty("Package", BindingFlags.Instance | BindingFlags.Public);
        return packageProperty?.GetValue(package) as Package;
    }

    private static System.Collections.Generic.IEnumerable<PackageRelationship> GetThumbnailRelationships(SpreadsheetDocument doc)
    {
        Package? package = GetPackage(doc);
        const string thumbnailRelationshipType = "http://schemas.openxmlformats.org/package/2006/relationships/metadata/thumbnail";
        // With no package, an empty sequence is returned, so both callers skip their relationship
        // loops.
        return package?.GetRelationshipsByType(thumbnailRelationshipType) ?? System.Linq.Enumerable.Empty<PackageRelationship>();
    }
}
