using Lornetec.DesktopCommunicationUtils.Messages;
using Orleans;

namespace Lornetec.CompareRunner.Grains.Contracts;

/// <summary>
/// Entry grain for one comparison request, keyed by the request id; it hands the request on to the
/// worker grain of the request's kind.
/// </summary>
public interface IComparisonGrain : IGrainWithStringKey
{
    /// <summary>
    /// Processes the request and returns its response; the token is passed on to the worker.
    /// </summary>
    Task<ResponseBase> ProcessAsync(RequestBase request, CancellationToken ct);
}
