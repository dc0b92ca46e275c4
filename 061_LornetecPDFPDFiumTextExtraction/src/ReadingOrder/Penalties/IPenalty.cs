/*
 * Exposes a penalty's label string and drawing colour as read-only properties.
 */
using System.Drawing;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Penalties
{
    public interface IPenalty
    {
        string Label { get; }
        Color Color { get; }
    }
}
