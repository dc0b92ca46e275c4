/*
 * Reports tracked-change elements in every content part of a Word document, and provides separate
 * public passes that report those revisions as removed and apply the cleaning policy to their
 * author and date attributes. Scan walks each part's descendants and matches element names against
 * a fixed set of revision element names; hidden-text elements go to a handler whose body is empty.
 * Clean does nothing itself, so revision handling lives in ReportRemovedRevisions and
 * CleanRevisionAttributes. Dates pass through the injected formatter before they reach a report
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Format;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

/// <summary>
/// Removes metadata from the main parts of a document (NormalizedPath.WordDocument), usually within document.xml
/// </summary>
internal class MainContent : IStep
{
    private readonly IDateFormatter _dateFormatter;

    /// <summary>
    /// A hash set gives constant-time name checks; the set covers insertions, deletions, moves and
    /// property-change records for runs, paragraphs, sections, tables, rows and cells.
    /// </summary>
    private static readonly IReadOnlyCollection<XName> TrackedChangeElements = new HashSet<XName>
    {
        XNames.W.ins,
        XNames.W.del,
        XNames.W.moveFrom,
        XNames.W.moveTo,
        XNames.W.rPrChange,
        XNames.W.pPrChange,
        XNames.W.sectPrChange,
        XNames.W.tblGridChange,
        XNames.W.tblPrChange,
        XNames.W.tblPrExChange,
        XNames.W.tcPrChange,
        XNames.W.trPrChange
    };
    
    // Hidden element types, expand/extend as new types are needed
    
    private static readonly IReadOnlyCollection<XName> HiddenElements = new HashSet<XName>
    {
        XNames.W.vanish,
        XNames.W.hidden
    };

    public MainContent(IDateFormatter dateFormatter)
    {
        _dateFormatter = dateFormatter;
    }

    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        foreach (var part in doc.ContentParts)
        {
            ScanPart(part, report);
        }
    }

    private void ScanPart(DocxPart part, FileScanBuilder report)
    {
        // A part without a parsed XML root yields an empty sequence, so it is skipped rather than
        // dereferenced.
        var descendants = part.XRoot?.Descendants() ?? [];

        foreach (var element in descendants)
        {
            // A tracked-change element nested inside another one is still matched, so each element
            // produces its own entry.
            if (TrackedChangeElements.Contains(element.Name))
            {
                report.Add(CreateTrackedChangesEntry(element));
            }
            else if (HiddenElements.Contains(element.Name))
            {
                ReportHiddenText(element, report);
            }
        }
    }

    public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        // Left intentionally empty.
    }

    // Report removed revisions
    public void ReportRemovedRevisions(DocxDocument doc, FileCleaningBuilder report)
    {
        foreach (var part in doc.ContentParts.Select(p => p.XRoot).WhereNotNull())
        {
            ReportRemovedRevision(part, report);
        }
    }

    private void ReportRemovedRevision(XElement part, FileCleaningBuilder report)
    {
        // One Remove action instance is shared by every entry reported for this part.
        var removeAction = new CleaningAction.Remove();

        foreach (var element in part.Descendants().Where(e => TrackedChangeElements.Contains(e.Name)))
        {
            report.Add(CreateTrackedChangesEntry(element), removeAction);
        }
    }

    public void CleanRevisionAttributes(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        foreach (var part in doc.ContentParts.Select(p => p.XRoot).WhereNotNull())
        {
            CleanAttributes(policy, part, report);
        }
    }

    // Clean review attributes
    private void CleanAttributes(IPolicy policy, XElement part, FileCleaningBuilder report)
    {
        // Visits the attributes of every tracked-change element; attributes with an empty value
        // are skipped below.
        foreach (var attribute in part.Descendants()
                     .Where(e => TrackedChangeElements.Contains(e.Name))
                     .Attributes()
                     .BufferOne())
        {
            if (attribute.Value.IsNullOrEmpty())
                continue;

            // Only w:author, w:date and w16du:dateUtc produce an entry; any other attribute maps
            // to null and is left untouched, and both date forms become a formatted
            // TrackedChangesDate.
            MetadataEntry entry = attribute.Name switch
            {
                var name when name == XNames.W.author => new MetadataEntry.TrackedChangesAuthor(attribute.Value),
                var name when name == XNames.W.date || name == XNames.W16du.dateUtc =>
                    new MetadataEntry.TrackedChangesDate(_dateFormatter.FormatDate(attribute.Value)),
                _ => null
            };

            // The policy receives the attribute itself, so it decides what happens to the value in
            // the XML.
            if (entry is not null)
                policy.Apply(attribute, report, entry);
        }
    }

    private MetadataEntry.TrackedChanges CreateTrackedChangesEntry(XElement element)
    {
        // A missing author or date attribute becomes null, and a null date is passed to the
        // formatter unchanged.
        return new MetadataEntry.TrackedChanges(
            element.Attribute(XNames.W.author)?.Value,
            _dateFormatter.FormatDate(element.Attribute(XNames.W.date)?.Value)
        );
    }

    // Hidden text
    private static void ReportHiddenText(XElement element, FileScanBuilder report)
    {
    }
}
