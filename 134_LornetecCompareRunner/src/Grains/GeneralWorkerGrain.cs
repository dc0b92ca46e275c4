/*
 * Hands every request straight to the injected dispatcher and returns its task unchanged.
 * StatelessWorker(1) allows one local activation per silo, and Reentrant lets further calls run
 * while one awaits the dispatcher.
 */
using Lornetec.CompareRunner.Grains.Contracts;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.ExceptionHandling;
using Orleans;
using Orleans.Concurrency;

namespace Lornetec.CompareRunner.Grains;

[StatelessWorker(1)]
[WorkerGrain]
[Reentrant]
/// <summary>
/// Orleans grain for handling messages unrelated to PDF.
/// </summary>
public class GeneralWorkerGrain : Grain, IGeneralWorker
{
    private readonly IRequestDispatcher _Dispatcher;

    public GeneralWorkerGrain(IRequestDispatcher dispatcher)
    {
        _Dispatcher = dispatcher;
    }

    /// <inheritdoc/>
    public Task<ResponseBase> HandleAsync(RequestBase request, CancellationToken ct) => _Dispatcher.HandleAsync(request, ct);
}
