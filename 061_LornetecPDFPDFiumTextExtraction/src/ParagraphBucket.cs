/*
 * Groups a paragraph's line buckets with their lists of tops and bottoms and an enclosing
 * rectangle.
 */
using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.PDFiumTextExtraction;

public class ParagraphBucket
{
    public readonly Rectangle Bounds;
    public readonly IReadOnlyList<LineBucket> LineBuckets;
    public readonly IReadOnlyList<float> Tops;
    public readonly IReadOnlyList<float> Bottoms;

    public ParagraphBucket(
        IReadOnlyList<LineBucket> lineBuckets,
        IReadOnlyList<float> tops,
        IReadOnlyList<float> bottoms,
        Rectangle? bounds = null)
    {
        
        LineBuckets = lineBuckets;
        Tops = tops;
        Bottoms = bottoms;
        // When no bounds are passed, they are computed as the bounding rectangle of the bounds of
        // all line buckets.
        Bounds = bounds ?? Rectangle.BoundingRectangle(LineBuckets.Select(lineBucket=>lineBucket.Bounds));
    }
}
