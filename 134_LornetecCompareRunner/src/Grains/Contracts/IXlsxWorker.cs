using Lornetec.DesktopCommunicationUtils.Messages;
using Orleans;

namespace Lornetec.CompareRunner.Grains.Contracts;

/// <summary>
/// Worker grain for Excel requests: redline comparisons and workbook conversions. Always addressed with key 0.
/// </summary>
public interface IXlsxWorker : IGrainWithIntegerKey
{
    /// <summary>
    /// Handles the request and returns its response.
    /// </summary>
    Task<ResponseBase> HandleAsync(RequestBase request, CancellationToken ct);
}
