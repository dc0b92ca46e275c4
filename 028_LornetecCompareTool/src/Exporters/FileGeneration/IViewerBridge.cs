using System.Threading.Tasks;
using System.Collections.Generic;

namespace Lornetec.CompareTool.Exporters.FileGeneration
{
    /// <summary>
    /// Provides access to the comparison viewer for data through the BridgeTo dispatcher call.
    /// </summary>
    public interface IViewerBridge
    {
        /// <summary>
        /// Submits a request to the viewer and waits for a response.
        /// </summary>
        /// <param name="requestKey">The request key for the bridge call.</param>
        /// <returns>The response from the viewer.</returns>
        Task<List<object>> SubmitRequestAndWaitAsync(string requestKey);
    }
}
