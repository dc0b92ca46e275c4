/*
 * Finds and deletes line numbers printed near the left edge of each page. For every page it reads
 * short integer text elements, merges horizontally adjacent ones into multi-digit candidates, and
 * asks LineNumberDetector whether they form a numbered column. If they do, it rewrites that page's
 * content without the text elements behind the accepted numbers. The result collects every
 * accepted candidate from every page. One ElementReader and one ElementWriter are reused page
 * after page, with each Begin paired with an End.
 */
using pdftron.PDF;
using Rectangle = Lornetec.PDF.Common.Primitives.Rectangle;
using RelativeTo = Lornetec.PDF.Common.Primitives.RelativeTo;

namespace Lornetec.PDF.Tuner.Steps;

public static class LineNumberRemover
{
    public static List<LineNumberCandidate> RemoveLineNumbers(PDFDoc pdf)
    {
        using var elementReader = new ElementReader();
        using var elementWriter = new ElementWriter();
        var found = new List<LineNumberCandidate>();

        // Pages are numbered from 1 here; a document with no pages yields an empty result.
        foreach (var page in Enumerable.Range(1, pdf.GetPageCount()).Select(pdf.GetPage))
        {
            List<LineNumberCandidate> foundOnPage =
                FindLineNumberCandidates(elementReader, page);
            HashSet<Rectangle>? lineNumberBboxes = LineNumberDetector.Detect(foundOnPage);
            
            // if this is a page with line numbers, then remove the elements that contribute
            // to the numbers and rewrite the contents of the page.
            if (lineNumberBboxes != null)
            {
                // Detect returns merged boxes, so accepted candidates are found again by box
                // equality to reach their individual elements.
                List<LineNumberCandidate> numbersFoundOnPage = foundOnPage
                    .Where(c => lineNumberBboxes.Contains(c.MergedBBox)).ToList();
                found.AddRange(numbersFoundOnPage);
                // Removal works on per-element boxes, because each digit of a merged number may be
                // its own element in the content stream.
                var bboxesToRemove = new HashSet<Rectangle>(numbersFoundOnPage
                    .SelectMany(c => c.Elements.Select(e => e.BBox)));
                RemoveElements(elementReader, elementWriter, page, bboxesToRemove);
            }
        }

        return found;
    }

    private static List<LineNumberCandidate> FindLineNumberCandidates(
        ElementReader elementReader, 
        Page page) =>
        MergeDigits(FindSingleDigits(elementReader, page));

    private static List<TextElement> FindSingleDigits(
        ElementReader elementReader, 
        Page page)
    {
        elementReader.Begin(page);

        var textElements = new List<TextElement>();
        
        Element? element;
        while ((element = elementReader.Next()) != null)
        {
            if (element.GetType() != Element.Type.e_text)
                continue;
            
            var bbox = new pdftron.PDF.Rect();
            if (!element.GetBBox(bbox))
                continue;
                
            // only short numbers near the left margin
            if (bbox.x1 > 100)
                continue;
            if (element.GetTextDataSize() > 4) 
                continue;
                
            // Non-numeric strings are dropped; a multi-character string such as "12" parses
            // directly into one element.
            if (int.TryParse(element.GetTextString(), out int value))
                textElements.Add(new TextElement(bbox.ToRectangle(), value));
        }
        
        elementReader.End();

        return textElements;
    }
    
    // Group adjacent digits into numbers
    private static List<LineNumberCandidate> MergeDigits(List<TextElement> elements)
    {
        var numbers = new List<LineNumberCandidate>();
        int i = 0;
        while (i < elements.Count)
        {
            int value = elements[i].Value;
            Rectangle bbox = elements[i].BBox;
            // Merging only joins elements that follow one another in reading order: "4" then an
            // adjacent "2" gives 4*10+2 = 42, with the union of both boxes.
            var group = new List<TextElement> { elements[i] };
            
            while (i + 1 < elements.Count 
                   && AreAdjacentDigits(elements[i].BBox, elements[i + 1].BBox))
            {
                i++;
                value = value * 10 + elements[i].Value;
                bbox = Rectangle.BoundingRectangle(bbox, elements[i].BBox);
                group.Add(elements[i]);
            }
            
            // Steps past the last merged element, so the next group starts on an unmerged element.
            i++;
            numbers.Add(new LineNumberCandidate(value, bbox, group));
        }
        return numbers;
    }
    
    // Returns true if two digit elements are adjacent horizontally (within 1pt)
    // and vertically overlap (same line), indicating they are parts of the same number
    // (e.g. “4” and “2” of “42”).
    private static bool AreAdjacentDigits(Rectangle a, Rectangle b) =>
        Math.Abs(b.Left - a.Right) < 1.0f 
            && a.VerticalOverlapRatio(b, RelativeTo.LargerEdge) > 0.5f;

    private static void RemoveElements(
        ElementReader elementReader, 
        ElementWriter elementWriter,
        Page page, 
        HashSet<Rectangle> bboxesToRemove)
    {
        elementReader.Begin(page);  
        // Replacement mode rebuilds the page content from what is written here, so every element
        // that is not skipped must be written back.
        elementWriter.Begin(page, ElementWriter.WriteMode.e_replacement, false);

        Element? element;
        while ((element = elementReader.Next()) != null)
        {
            if (element.GetType() == Element.Type.e_text)
            {
                var bbox = new pdftron.PDF.Rect();
                if (element.GetBBox(bbox))
                {
                    // Matching relies on exact box equality with the boxes gathered in
                    // FindSingleDigits, which used the same GetBBox call and conversion.
                    if (bboxesToRemove.Contains(bbox.ToRectangle()))
                        continue; // skip — removes the element from output
                }
            }

            elementWriter.WriteElement(element);
        }

        elementReader.End();
        elementWriter.End();
    }
}
