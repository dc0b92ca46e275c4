/*
 * Lets code written against IViewerBridge call the frontend's BridgeToComparisonViewer, passing
 * each request key straight through and returning its response list unchanged; the changes report
 * provider uses it to reach the live viewer.
 */
using Lornetec.FrontendBundle.ComparisonViewer;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Lornetec.CompareTool.Exporters.FileGeneration
{
    /// <summary>
    /// Adapter that wraps BridgeToComparisonViewer to implement IViewerBridge.
    /// </summary>
    public class ViewerBridgeAdapter : IViewerBridge
    {
        private readonly BridgeToComparisonViewer _viewerBridge;

        public ViewerBridgeAdapter(BridgeToComparisonViewer bridge)
        {
            _viewerBridge = bridge;
        }

        public async Task<List<object>> SubmitRequestAndWaitAsync(string requestKey)
        {
            return await _viewerBridge.SubmitRequestAndWaitAsync(requestKey);
        }
    }
}
