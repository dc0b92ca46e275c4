using System;
using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.PDFiumTextExtraction
{
    public static class TextExtractionUtilities
    {
        /// <summary>
        /// Determines font-size independent ratio of page size
        /// </summary>
        public static double A4PageSizeRatio(Size pageSize)
        {
            // Scales with the inverse square root of page area. A page whose area is 484704 gives
            // 1, and a page with four times that area gives 0.5. A zero dimension divides by zero
            // and yields infinity.
            return Math.Sqrt(484704d / (pageSize.Width * pageSize.Height));
        }
    }
}
