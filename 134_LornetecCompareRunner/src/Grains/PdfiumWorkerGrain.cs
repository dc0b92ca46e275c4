/*
 * Orleans grain that passes every request straight to the injected dispatcher; maxLocalWorkers: 1
 * keeps at most one activation of it per silo.
 */
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner.Grains.Contracts;
using Lornetec.DesktopCommunicationUtils.Messages;
using Orleans;
using Orleans.Concurrency;

namespace Lornetec.CompareRunner.Grains;

/// <summary>
/// Worker grain handling PDFium-backed requests: PDF comparisons, validation,
/// conversions and exports.
/// </summary>
[WorkerGrain]
[StatelessWorker(maxLocalWorkers: 1)]
public class PdfiumWorkerGrain : Grain, IPdfiumWorker
{
    private readonly IRequestDispatcher _dispatcher;

    public PdfiumWorkerGrain(IRequestDispatcher dispatcher)
    {
        _dispatcher = dispatcher;
    }

    /// <summary>
    /// Returns the dispatcher's task directly, without awaiting, so its result or exception reaches
    /// the caller unchanged.
    /// </summary>
    public Task<ResponseBase> HandleAsync(RequestBase request, CancellationToken ct)
    {
        return _dispatcher.HandleAsync(request, ct);
    }
}
