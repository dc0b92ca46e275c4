/*
 * Holds what OpenRedline rebuilds from a redline project: the comparison context, the docx compare
 * response and the viewer PDF response. The values are set once in the constructor and exposed
 * read-only.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonExecution.Tasks;

namespace Lornetec.CompareTool.DotLornetec
{
    internal class RedlineProjectOpened
    {
        private readonly PreprocessedComparisonContext _context;
        private readonly DocxCompareResponse _response;
        /// <summary>
        /// Carries the redline PDF path with IsPreview set, as OpenRedline builds it.
        /// </summary>
        private readonly DocxViewerPdfResponse _viewerApdfResponse;

        public PreprocessedComparisonContext Context => _context;
        public DocxCompareResponse Response => _response;
        public DocxViewerPdfResponse ViewerResponse => _viewerApdfResponse;

        public RedlineProjectOpened(PreprocessedComparisonContext context, DocxCompareResponse response, DocxViewerPdfResponse viewerPdfResponse)
        {
            _context = context;
            _response = response;
            _viewerApdfResponse = viewerPdfResponse;
        }
    }
}
