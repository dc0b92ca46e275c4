using Lornetec.DesktopCommunicationUtils.Messages;

namespace Lornetec.CompareRunner.Grains.Contracts;

/// <summary>
/// Runs a request inside the silo process; the worker grains forward every request to it.
/// </summary>
public interface IRequestDispatcher
{
    Task<ResponseBase> HandleAsync(RequestBase request, CancellationToken cancellationToken);
}
