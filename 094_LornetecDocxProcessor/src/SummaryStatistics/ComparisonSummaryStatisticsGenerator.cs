/*
 * Summarizes the tracked changes in a DOCX revision document as counts of inserted and deleted
 * words, inserted, deleted and modified tables, and inserted and deleted images. Generate opens
 * the revision file and passes it to one statistics method per category, then disposes it on
 * return. Each statistics method gathers elements from all content parts through
 * RenderedDescendants, which skips mc:Fallback branches. Tables are classified by summing one
 * revision mark per cell into a CellChanges value.
 */
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Xml;

namespace Lornetec.Docx.Processor.SummaryStatistics;

public static class ComparisonSummaryStatisticsGenerator
{
    public static DocxComparisonSummary Generate(
        FilePath revisionFilePath,
        FileName originalFileName,
        FileName modifiedFileName)
    {
        using DocxDocument revisionDocument = DocxDocument.Open(revisionFilePath);

        DocxComparisonSummary result = new DocxComparisonSummary {
            OriginalFileName = originalFileName,
            ModifiedFileName = modifiedFileName,
            WordChanges = GenerateWordStatistics(revisionDocument),
            TableChanges = GenerateTableStatistics(revisionDocument),
            ImageChanges = GenerateImageStatistics(revisionDocument),
        };

        return result;
    }

    private static SimpleChangeSummary GenerateWordStatistics(IReadOnlyDocxDocument document)
    {
        // Inserted words come from w:t text nodes that have a w:ins ancestor at any depth. Deleted
        // words come from w:delText, which needs no ancestor check.
        int insertCount = RenderedDescendants(document, XNames.W.t)
            .Where(t => t.Ancestors(XNames.W.ins).Any())
            .Sum(t => CountWords(t.Value));
        
        int deleteCount = RenderedDescendants(document, XNames.W.delText)
            .Sum(t => CountWords(t.Value));

        SimpleChangeSummary result = new SimpleChangeSummary {
            Inserted = insertCount,
            Deleted = deleteCount
        };

        return result;
    }

    /// <summary>
    /// Returns descendant elements of all content parts that match the given name.
    /// A part of the document may have an alternative modern representation using the mc:Choice/mc:Fallback mechanism.
    /// This method does not descend into mc:Fallback elements, so the fallback branch is ignored.
    /// </summary>
    private static IEnumerable<IReadOnlyXElement> RenderedDescendants(
        IReadOnlyDocxDocument document,
        XName name)
    {
        return document.ContentParts.SelectMany(
            part => part.XRoot.AssertNotNull().Descendants(name, e => e.Name != XNames.MC.Fallback)
        );
    }

    private static int CountWords(string s)
    {
        // Splits on single spaces only and drops the empty pieces, so "a  b" counts 2. Tabs or
        // other whitespace inside one text node do not separate words.
        return s.Split(' ').Count(s => s.Length > 0);
    }

    private static ComplexChangeSummary GenerateTableStatistics(IReadOnlyDocxDocument document)
    {
        IEnumerable<IReadOnlyXElement> tables = RenderedDescendants(document, XNames.W.tbl);

        int deletedTables = 0;
        int insertedTables = 0;
        int modifiedTables = 0;

        foreach (IReadOnlyXElement table in tables)
        {
            // Each direct w:tc under a direct w:tr adds exactly one of Match, Ins or Del. A table
            // with no rows sums to None and is treated as unchanged.
            CellChanges changes = table
                .Elements(XNames.W.tr)
                .SelectMany(tr => tr.Elements(XNames.W.tc))
                .Aggregate(CellChanges.None, (s, tc) => s + GetCellRevisionType(tc));

            if (changes is { Ins: 0, Del: 0 })
            {
                // table was unchanged
                continue;
            }
            
            // For example, three cells all marked cellDel give {Del: 3}, which counts as deleted.
            // Two unmarked cells plus one cellIns give {Match: 2, Ins: 1}, which counts as
            // modified.
            if (changes is { Ins: 0, Match: 0 })
            {
                // table was deleted
                deletedTables += 1;
            }
            else if (changes is { Del: 0, Match: 0 })
            {
                // table was inserted
                insertedTables += 1;
            }
            else
            {
                modifiedTables += 1;
            }
        }

        ComplexChangeSummary result = new ComplexChangeSummary {
            Inserted = insertedTables,
            Deleted = deletedTables,
            Modified = modifiedTables,
        };

        return result;
    }

    private static CellChanges GetCellRevisionType(IReadOnlyXElement cell)
    {
        // The DR.cellRevision attribute is checked before the w:cellDel and w:cellIns child
        // elements and wins over them. Any attribute value other than "cellDel" or "cellIns"
        // throws. If both child elements are present, cellDel is returned.
        IReadOnlyXElement? tcPr = cell.Element(XNames.W.tcPr);
        if (tcPr is not null)
        {
            IReadOnlyXAttribute? revision = tcPr.Attribute(DR.cellRevision);
            if (revision is not null)
            {
                return revision.Value switch
                {
                    "cellDel" => CellChanges.SingleDel,
                    "cellIns" => CellChanges.SingleIns,
                    _ => throw new InvalidCastException("Unexpected cell revision attribute value: " + revision.Value)
                };
            }

            if (tcPr.Element(XNames.W.cellDel) is not null)
            {
                return CellChanges.SingleDel;
            }

            if (tcPr.Element(XNames.W.cellIns) is not null)
            {
                return CellChanges.SingleIns;
            }
        }

        return CellChanges.SingleMatch;
    }
    
    /// <summary>
    /// The fields are mutable, but + always builds a new instance. Because None and the Single
    /// properties create a fresh object on every access, the Aggregate seed is never shared or
    /// altered.
    /// </summary>
    private record CellChanges
    {
        public int Match;
        public int Ins;
        public int Del;

        public static CellChanges operator +(CellChanges a, CellChanges b)
        {
            CellChanges result = new() {
                Match = a.Match + b.Match,
                Ins = a.Ins + b.Ins,
                Del = a.Del + b.Del
            };
            return result;
        }

        public static CellChanges None => new();
        public static CellChanges SingleMatch => new() { Match = 1 };
        public static CellChanges SingleDel => new() { Del = 1 };
        public static CellChanges SingleIns => new() { Ins = 1 };
    }

    private static SimpleChangeSummary GenerateImageStatistics(IReadOnlyDocxDocument document)
    {
        // The list is materialized because it is enumerated twice. Ancestors are searched all the
        // way to the root, so a drawing under both a w:del and a w:ins element is counted in both
        // totals.
        List<IReadOnlyXElement> images = RenderedDescendants(document, XNames.W.drawing).ToList();

        int deletedImages = images.Count(img => img.Ancestors().Any(e => e.Name.IsAnyOf(XNames.W.del)));
        int insertedImages = images.Count(img => img.Ancestors().Any(e => e.Name.IsAnyOf(XNames.W.ins)));

        SimpleChangeSummary result = new SimpleChangeSummary {
            Deleted = deletedImages,
            Inserted = insertedImages
        };

        return result;
    }
}
