using Lornetec.DesktopCommunicationUtils.Messages;
using Orleans;

namespace Lornetec.CompareRunner.Grains.Contracts;

/// <summary>
/// Worker grain for PDFium-backed requests: PDF comparisons, validation, conversions and exports. Always addressed with key 0.
/// </summary>
public interface IPdfiumWorker : IGrainWithIntegerKey
{
    /// <summary>
    /// Handles the request and returns its response.
    /// </summary>
    Task<ResponseBase> HandleAsync(RequestBase request, CancellationToken ct);
}
