/*
 * Enumerates three barrier kinds: obstacle, gutter and XY cut.
 */
namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Metrics
{
    public enum BarrierType { Obstacle, Gutter, XyCut }
}
