/*
 * Builds a preview copy of a .docx that keeps roughly the first pageCount pages. GeneratePreview
 * opens the revision file, and CreatePreviewDocument clones it and asks GetElementToCut for the
 * last body element to keep. GetElementToCut uses Word's rendered page breaks when any exist.
 * Otherwise it walks GetElements, adding up estimated heights in twips from
 * EstimateParagraphHeight and table row counts until the page budget is met. The body is then
 * rebuilt from the start up to that element plus its section properties, and NUMPAGES fields in
 * headers and footers are neutralised.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Processor;

public static class PreviewDocumentGenerator
{
    public static void GeneratePreview(
        string revisionFilePath,
        string previewOutputPath,
        int pageCount)
    {
        using var revisionDocument = DocxDocument.Open(revisionFilePath);
        using var previewDocument = CreatePreviewDocument(revisionDocument, pageCount);

        previewDocument.SaveAs(previewOutputPath);
    }

    private static IReadOnlyDocxDocument CreatePreviewDocument(
        IReadOnlyDocxDocument input,
        int pageCount)
    {
        // Work on an editable clone so the opened revision document is never modified.
        var document = input.Clone(isEditable: true);

        var elementToCut = GetElementToCut(document, pageCount);

        // A cut at the body's own sectPr means nothing needs trimming, so the full clone is
        // returned.
        if (elementToCut.Name == XNames.W.sectPr)
        {
            return document;
        }

        // Section properties sit at the end of the section they govern, so the first sectPr at or
        // after the cut belongs to the cut element's section. It is either the body-level one or
        // one inside a later paragraph's pPr. It is appended as a direct body child so the trimmed
        // body still ends with a sectPr.
        var sectionProperties = elementToCut.ElementsAfterSelf()
            .Select(e => e.Name switch
            {
                _ when e.Name == XNames.W.sectPr => e,
                _ when e.Name == XNames.W.p => e.Element(XNames.W.pPr)?.Element(XNames.W.sectPr),
                _ => null
            })
            .WhereNotNull()
            .First();

        // The new root keeps the original root's attributes but only this single body as its
        // child.
        var previewRoot = document.MainDocxPart.XRoot.CloneWithoutChildren();

        var lastParagraph = new XElement(
            XNames.W.body,
            elementToCut.ElementsBeforeSelf().ToArray(),
            elementToCut,
            sectionProperties);
        previewRoot.Add(lastParagraph);

        document.MainDocxPart.XRoot.ReplaceWith(previewRoot);

        var headersAndFooters =
            document.MainDocxPart.HeaderParts.Concat(document.MainDocxPart.FooterParts);

        // Replace NUMPAGES fields with a placeholder symbol field
        headersAndFooters.ForEach(e =>
        {
            // This is a plain text replacement on the serialized XML, so every occurrence of the
            // word in the part changes, not only field instructions.
            var xml = e.XRoot.AssertNotNull().ToString().Replace(
                "NUMPAGES",
                $"SYMBOL 63");
            e.XRoot.AssertNotNull().ReplaceWith(XElement.Parse(xml));
        });

        return document;
    }

    /// <summary>
    /// Returns a direct child of body; CreatePreviewDocument keeps everything up to and including
    /// it.
    /// </summary>
    private static IReadOnlyXElement GetElementToCut(DocxDocument document, int pageCount)
    {
        var body = document.MainDocxPart.XRoot.Element(XNames.W.body).AssertNotNull();

        // First look for rendered page breaks, as they are the most accurate hint at page locations
        if (body.Descendants(XNames.W.lastRenderedPageBreak).Any())
        {
            // Take(pageCount).Last() picks the pageCount-th rendered break; when the document has
            // fewer it already fits and is kept whole; a pageCount of zero or less leaves nothing
            // to take and Last throws.
            var breaks = body.Descendants(XNames.W.lastRenderedPageBreak).Take(pageCount).ToList();
            if (breaks.Count < pageCount)
            {
                // If the document has fewer rendered breaks than requested pages, the last body
                // child is returned, which keeps the whole body.
                return body.Elements().Last();
            }

            var last = breaks.Last();

            // Breaks sit deep inside runs, so climb to the body-level ancestor that holds the
            // pageCount-th break.
            while (!Equals(last.Parent?.Name, XNames.W.body))
            {
                last = last.Parent;
            }

            return last.AssertNotNull();
        }

        // If no rendered page breaks, try a more naive approach to estimate how many pages
        var page = 0;
        var currentCount = 0;

        foreach (var (description, sectionProperties) in GetElements(document))
        {
            if (description.Name == XNames.W.p)
            {
                var sectionBreak = description
                    .Element(XNames.W.pPr)?.Element(XNames.W.sectPr);

                if (sectionBreak is not null
                    && sectionBreak.Element(XNames.W.type)?.Attribute(XNames.W.val)?.Value !=
                    "continuous")
                {
                    // A non-continuous section break starts a new page, so the page count goes up
                    // and the running height resets; the breaking paragraph itself adds no height.
                    page++;
                    currentCount = 0;
                }
                else
                {
                    currentCount += EstimateParagraphHeight(description, document);
                }
            }
            else if (description.Name == XNames.W.tbl)
            {
                var nRowsInTable = description.Descendants(XNames.W.tr).Count();
                // Budgets about 66 lines per page, minus lines already used (twips / 240), with a
                // floor of 100. Example: pageCount 1, currentCount 2400 gives 66 - 10 = 56, so the
                // limit is 100.
                var linesAtTop = Math.Max(100, (pageCount * 66) - (currentCount / 240));
                if (nRowsInTable > linesAtTop)
                {
                    // In the example above, a 150-row table exceeds 100, and the cut keeps rows
                    // before index max(10, 56) = 56. This threshold never exceeds linesAtTop,
                    // which is below the row count, so ElementAt stays in range.
                    var lineBreakThreshold = Math.Max(10, (pageCount * 66) - (currentCount / 240));
                    var description2 = description.Clone();
                    var breakable =
                        description2.Descendants(XNames.W.tr).ElementAt(lineBreakThreshold);
                    // This removes the chosen row and every later descendant in document order,
                    // truncating the cloned table. The clone then replaces the original in the
                    // body.
                    description2.Descendants().SkipWhile(e => e != breakable).Remove();
                    description.ReplaceWith(description2);
                    return description2;
                }

                // Each table row counts as one line of 240 twips, the same unit as paragraphs and
                // the line budget above.
                currentCount += nRowsInTable * 240;
            }
            else if (description.Name == XNames.W.sdt)
            {
                currentCount += Math.Max(
                    1,
                    description.Descendants(XNames.W.p).Sum(p => EstimateParagraphHeight(p, document)));
            }

            // The page size's height is read in twips; 15840 twips is 11 inches when it is
            // absent.
            var docXSize = float.Parse(
                sectionProperties.Element(XNames.W.pgSz)?.Attribute(XNames.W.h)?.Value ?? "15840",
                CultureInfo.InvariantCulture);
            // Whole pages plus the fraction filled. Example: pageCount 2, page 1, currentCount
            // 8000, height 15840 gives 1.505, so the walk continues.
            if (page + (currentCount / docXSize) >= pageCount)
            {
                return description;
            }
        }

        return body.Elements().Last();
    }

    /// <summary>
    /// Font sizes are w:sz half-points, with a default of 24, and about 2000 / fontSize characters
    /// fit per line. Example: 200 characters at size 24 gives ceil(201 / 83.3) = 3 lines. Each line
    /// is max(line spacing, 240) high, so the result is 720 plus the before and after spacing.
    /// </summary>
    private static int EstimateParagraphHeight(IReadOnlyXElement paragraph, IReadOnlyDocxDocument document)
    {
        var paragraphProperties = document.MainDocxPart.EffectiveStyleDefinitionsCache
            .GetEffectiveParagraphProperties(paragraph)
            .GetValueOrDefault<ParagraphSpacing>();
        var lineSpacing = (int)float.Parse(
            paragraphProperties?.Attribute(XNames.W.line)?.Value ?? "0",
            CultureInfo.InvariantCulture);
        var beforeSpacing = (int)float.Parse(
            paragraphProperties?.Attribute(XNames.W.before)?.Value ?? "0",
            CultureInfo.InvariantCulture);
        var afterSpacing = (int)float.Parse(
            paragraphProperties?.Attribute(XNames.W.after)?.Value ?? "0",
            CultureInfo.InvariantCulture);
        var fontSizes = paragraph.Descendants(XNames.W.rPr)
            .Select(e => e.Element(XNames.W.sz)?.Attribute(XNames.W.val)?.Value)
            .WhereNotNull()
            .ToList();
        var fontSize = fontSizes.Any() ? (int)fontSizes.Average(s => float.Parse(
            s,
            CultureInfo.InvariantCulture)) : 24;
        var stuff2 = 2000d / fontSize;
        var stuff = paragraph.Descendants(XNames.W.t).Select(t => t.Value).StringConcat();
        var lineCount = (int)Math.Ceiling((1d + stuff.Length) / stuff2);
        var behaviourBasedLineHeight = Math.Max(lineSpacing, fontSize * 10);
        var heightOfElement = (lineCount * behaviourBasedLineHeight) + beforeSpacing + afterSpacing;
        return heightOfElement;
    }

    /// <summary>
    /// Pairs each body child with the sectPr that governs it. paragraphs lists section properties
    /// in order, and the enumerator moves forward only after a paragraph that closes a section.
    /// </summary>
    private static IEnumerable<(XElement description, XElement sectionProperties)> GetElements(
        DocxDocument document)
    {
        var body = document.MainDocxPart.XRoot.Element(XNames.W.body).AssertNotNull();

        var paragraphs = body.Elements().Select(e => e.Name switch
        {
            _ when e.Name == XNames.W.sectPr => e,
            _ when e.Name == XNames.W.p => e.Element(XNames.W.pPr)?.Element(XNames.W.sectPr),
            _ => null
        })
            .WhereNotNull();

        using var sectionPropertiesEnumerator = paragraphs.GetEnumerator();
        // Positions the enumerator on the first section's properties before any element is
        // yielded.
        sectionPropertiesEnumerator.MoveNext();

        foreach (var description in body.Elements())
        {
            // Yield before advancing, so a paragraph that ends a section is still paired with its
            // own section's properties.
            yield return (description, sectionPropertiesEnumerator.Current);

            if (description.Name != XNames.W.p)
            {
                continue;
            }

            var sectionBreak = description.Element(XNames.W.pPr)?.Element(XNames.W.sectPr);

            if (sectionBreak is not null)
            {
                sectionPropertiesEnumerator.MoveNext();
            }
        }
    }
}
