using ElraVan.WebHost.ComparisonViewer.Transport;

namespace Lornetec.CompareTool.Exporters.FileGeneration;

/// <summary>
///     Implementation of <see cref="IViewerRequestClient"/> that forwards requests
///     to the comparison viewer transport handler.
/// </summary>
public class ViewerRequestClient : IViewerRequestClient
{
    private readonly ComparisonViewerTransportHandler _handler;

    public ViewerRequestClient(ComparisonViewerTransportHandler handler)
    {
        _handler = handler;
    }

    public async Task<List<object>> SubmitRequestAndWaitAsync(string requestKey)
    {
        // The result is returned as the handler produced it; no timeout or filtering is added
        // here.
        return await _handler.SubmitRequestAndWaitAsync(requestKey);
    }
}
