namespace Lornetec.CompareTool.Exporters.FileGeneration;

/// <summary>
///     Stub implementation of <see cref="IViewerRequestClient"/> that always returns an empty result.
/// </summary>
public class ViewerRequestStub : IViewerRequestClient
{
    /// <summary>
    /// Always completes at once with a new empty list, so callers never wait and never get null.
    /// </summary>
    public Task<List<object>> SubmitRequestAndWaitAsync(string requestKey)
    {
        // Stub implementation - returns empty result
        return Task.FromResult(new List<object>());
    }
}
