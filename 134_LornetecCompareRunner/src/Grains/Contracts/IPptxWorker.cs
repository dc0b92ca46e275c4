using Lornetec.DesktopCommunicationUtils.Messages;
using Orleans;

namespace Lornetec.CompareRunner.Grains.Contracts;

/// <summary>
/// Worker grain for PowerPoint requests: redlines, viewer PDFs and presentation conversions. Always addressed with key 0.
/// </summary>
public interface IPptxWorker : IGrainWithIntegerKey
{
    /// <summary>
    /// Handles the request and returns its response.
    /// </summary>
    Task<ResponseBase> HandleAsync(RequestBase request, CancellationToken ct);
}
