using Lornetec.CompareRunner.Grains.Contracts;
using Lornetec.DesktopCommunicationUtils.Messages;

namespace Lornetec.CompareRunner.Grains;

/// <summary>
/// Concrete <see cref="IRequestRouter"/> — classifies every incoming
/// <see cref="RequestBase"/> via <see cref="RequestClassifier.ClassifyOrDefault"/>.
/// A request subclass the router has never seen goes to the Pdfium worker.
/// </summary>
public sealed class RequestRouter : IRequestRouter
{
    /// <inheritdoc />
    public WorkerKind Classify(RequestBase request) => RequestClassifier.ClassifyOrDefault(request);
}
