using Lornetec.DesktopCommunicationUtils.Messages;

namespace Lornetec.CompareRunner.Grains.Contracts;

/// <summary>
/// Decides which kind of worker handles a request.
/// </summary>
public interface IRequestRouter
{
    WorkerKind Classify(RequestBase request);
}
