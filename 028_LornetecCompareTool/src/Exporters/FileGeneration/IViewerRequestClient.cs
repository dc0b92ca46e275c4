using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.Exporters.FileGeneration;

/// <summary>
/// Interface for communicating with viewer during export operations.
/// Provides the contract between export services and viewer communication clients.
/// </summary>
public interface IViewerRequestClient
{
    /// <summary>
    /// Submits a request to the viewer and waits for the response.
    /// </summary>
    /// <param name="requestKey">The unique request key.</param>
    /// <returns>A task that represents the asynchronous operation with a collected list of messages.</returns>
    Task<List<object>> SubmitRequestAndWaitAsync(string requestKey);
}
