using Lornetec.DesktopCommunicationUtils.Messages;
using Orleans;

namespace Lornetec.CompareRunner.Grains.Contracts;

/// <summary>
/// Worker grain for every request that has no dedicated worker. Always addressed with key 0.
/// </summary>
public interface IGeneralWorker : IGrainWithIntegerKey
{
    /// <summary>
    /// Handles the request and returns its response.
    /// </summary>
    Task<ResponseBase> HandleAsync(RequestBase request, CancellationToken ct);
}
