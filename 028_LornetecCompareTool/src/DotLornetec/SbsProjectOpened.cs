/*
 * Holds what HandleSbsProject rebuilds from a side-by-side project: the comparison context and the
 * PDF response with its changes and scroll map paths, set once in the constructor.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.ComparisonDisplay;

namespace Lornetec.CompareTool.DotLornetec
{
    internal class SbsProjectOpened
    {
        private readonly PreprocessedComparisonContext _context;
        private readonly PdfCompareResponse _response;

        public PreprocessedComparisonContext Context => _context;
        public PdfCompareResponse Response => _response;

        public SbsProjectOpened(PreprocessedComparisonContext context, PdfCompareResponse response)
        {
            _context = context;
            _response = response;
        }
    }
}
