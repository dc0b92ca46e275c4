/*
 * Tells whether a page looks like a scanned image with a hidden text layer over it. It walks the
 * page content, descending into form XObjects up to 16 levels deep. On the way it collects
 * normalized boxes of images and of hidden text (invisible render mode, or a font name containing
 * GlyphLess) and counts all other text elements. A smaller image whose area is at least 40%
 * overlapped by hidden text returns true at once. Otherwise an image covering half the page or
 * more counts only when at least 5 hidden boxes lie over some image and visible text is at most
 * 20% of the total.
 */
using pdftron.PDF;
using Rectangle = Lornetec.PDF.Common.Primitives.Rectangle;

namespace Lornetec.PDF.Tuner.Steps;

internal static class OcrOverlayDetector
{
    public static bool HasImageHiddenText(Page page)
    {
        double pageArea = page.GetPageWidth() * page.GetPageHeight();
        // A zero or negative page area returns false before any content is read.
        if (pageArea <= 0)
            return false;

        var collected = new CollectedBBoxes();
        using (var reader = new ElementReader())
        {
            reader.Begin(page);
            CollectBBoxes(reader, collected, 0);
            reader.End();
        }
        
        // Tracks per hidden box whether any image overlaps it, so each box is counted once however
        // many images it touches.
        var hiddenTextCovered = new bool[collected.HiddenText.Count];
        bool hasPageSizedImage = false;

        foreach (var imageBbox in collected.Images)
        {
            float imageArea = imageBbox.Area;
            if (imageArea <= 0)
                continue;

            double overlappedArea = 0;
            for (int i = 0; i < collected.HiddenText.Count; i++)
            {
                float overlapArea = imageBbox.IntersectionArea(collected.HiddenText[i]);
                if (overlapArea <= 0)
                    continue;
                // The overlaps are summed per box, so text boxes that overlap each other count
                // twice. For an image of area 100, overlaps of 30 and 15 sum to 45, which meets
                // the 40 threshold.
                overlappedArea += overlapArea;
                hiddenTextCovered[i] = true;
            }
            
            if (overlappedArea <= 0)
                continue; // no hidden text over this image
            
            // image covers at least half of the page
            if (imageArea >= 0.5 * pageArea)
            {
                hasPageSizedImage = true;
            }
            else if (imageArea >= 4
                     && overlappedArea >= 0.4 * imageArea) // hidden text covers much of the image
            {
                return true;
            }
        }

        int coveredTextCount = CntCovered(hiddenTextCovered);
        int total = coveredTextCount + collected.VisibleTextCount;
        
        // a page-sized image with mostly hidden text on top of it
        if (hasPageSizedImage && coveredTextCount >= 5)
            return collected.VisibleTextCount <= 0.2 * total;

        return false;
    }

    private static void CollectBBoxes(ElementReader reader, CollectedBBoxes collected, int depth)
    {
        Element? e;
        while ((e = reader.Next()) != null)
        {
            switch(e.GetType())
            {
                case Element.Type.e_text:
                    if (IsIndecipherableText(e))
                    {
                        var bbox = new pdftron.PDF.Rect();
                        if (e.GetBBox(bbox))
                        {
                            bbox.Normalize();
                            collected.HiddenText.Add(bbox.ToRectangle());
                        }
                    }
                    else
                        collected.VisibleTextCount++;
                    break;
                case Element.Type.e_form: // xobj
                    // Bounds the recursion; forms nested deeper than 16 levels are skipped
                    // entirely.
                    if (depth < 16)
                    {
                        reader.FormBegin();
                        CollectBBoxes(reader, collected, depth + 1);
                        reader.End();
                    }
                    break;
                case Element.Type.e_image:
                case Element.Type.e_inline_image:
                {
                    var bbox = new pdftron.PDF.Rect();
                    // The continue resumes the while loop, so an image without a box is skipped
                    // just as a break would skip it.
                    if (!e.GetBBox(bbox))
                        continue;
                    bbox.Normalize();
                    collected.Images.Add(bbox.ToRectangle());
                    break;
                }
            }
        }
    }

    private static bool IsIndecipherableText(Element e)
    {
        GState state = e.GetGState();
        if (state.GetTextRenderMode() == GState.TextRenderingMode.e_invisible_text)
            return true;

        // A missing font gives a null name, so the element counts as visible text.
        string? fn = state.GetFont()?.GetName();
        return fn != null && fn.Contains("GlyphLess", StringComparison.OrdinalIgnoreCase);
    }

    private static int CntCovered(bool[] imageCovered)
    {
        var covered = 0;
        foreach (bool c in imageCovered)
        {
            if (c) covered++;
        }
        return covered;
    }

    /// <summary>
    /// Mutable accumulator passed through every recursion level, so nested forms add to the same
    /// lists and count.
    /// </summary>
    private sealed class CollectedBBoxes
    {
        public int VisibleTextCount;
        public readonly List<Rectangle> HiddenText = new();
        public readonly List<Rectangle> Images = new();
    }
}
