using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.Exporters.FileGeneration
{
    /// <summary>
    /// Test stub for IViewerBridge that returns empty results immediately.
    /// </summary>
    public class TestViewerBridgeStub : IViewerBridge
    {
        /// <summary>
        /// Returns an empty list immediately.
        /// </summary>
        public Task<List<object>> SubmitRequestAndWaitAsync(string requestKey)
        {
            // Callers that read element zero of the result get an out-of-range exception from this
            // stub, which the changes-report exporter turns into its own failure.
            return Task.FromResult(new List<object>());
        }
    }
}
