/*
 * Holds the highlight paths for the left and right documents and hands out one side's array on
 * request.
 */
using Lornetec.PDF.PDFium.Helpers;
using Side = Lornetec.Utilities.NetStandard.Side;

namespace Lornetec.PDF.Compare.Highlights
{
    public class PdfHighlightPathsSet
    {
        private readonly PdfHighlightPath[] _pathsLeft;
        private readonly PdfHighlightPath[] _pathsRight;

        public PdfHighlightPathsSet(PdfHighlightPath[] pathsLeft, PdfHighlightPath[] pathsRight)
        {
            // A null argument becomes an empty array, so GetSide never returns null.
            _pathsLeft = pathsLeft ?? System.Array.Empty<PdfHighlightPath>();
            _pathsRight = pathsRight ?? System.Array.Empty<PdfHighlightPath>();
        }

        /// <summary>
        /// Any value other than Left returns the right array, and the stored array itself is
        /// returned.
        /// </summary>
        public PdfHighlightPath[] GetSide(Side side) => side switch
        {
            Side.Left => _pathsLeft,
            Side.Right => _pathsRight,
            _ => _pathsRight
        };
    }
}
