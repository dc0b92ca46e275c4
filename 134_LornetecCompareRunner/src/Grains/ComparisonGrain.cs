/*
 * Passes each comparison request to a worker grain picked by the router's classification and
 * returns that worker's response. The grain holds no state beyond its injected factory and router,
 * and it logs when it is deactivated.
 */
using Lornetec.CompareRunner.Grains.Contracts;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.ExceptionHandling;
using Orleans;
using Orleans.Runtime;
using RequestBase = Lornetec.DesktopCommunicationUtils.Messages.RequestBase;
using log4net;

namespace Lornetec.CompareRunner.Grains;

[CollectionAgeLimit(Minutes = 2)]
[WorkerGrain]
/// <summary>
/// Orleans grain for performing comparisons.
/// </summary>
public class ComparisonGrain : Grain, IComparisonGrain
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(ComparisonGrain));
    private readonly IGrainFactory _OrleansGrainFactory;
    private readonly IRequestRouter _RequestRouter;

    public ComparisonGrain(IGrainFactory factory, IRequestRouter router)
    {
        _OrleansGrainFactory = factory;
        _RequestRouter = router;
    }

    /// <inheritdoc/>
    public Task<ResponseBase> ProcessAsync(RequestBase request, CancellationToken ct)
    {
        // Every branch asks for key 0, so all requests of one kind go to the same grain identity.
        // Any kind other than Pdfium, Pptx or Xlsx falls through to the general worker. The
        // worker's task is returned without being awaited here.
        return _RequestRouter.Classify(request) switch
        {
            WorkerKind.Pdfium => _OrleansGrainFactory
                .GetGrain<IPdfiumWorker>(0)
                .HandleAsync(request, ct),
            WorkerKind.Pptx => _OrleansGrainFactory
                .GetGrain<IPptxWorker>(0)
                .HandleAsync(request, ct),
            WorkerKind.Xlsx => _OrleansGrainFactory
                .GetGrain<IXlsxWorker>(0)
                .HandleAsync(request, ct),
            _ => _OrleansGrainFactory
                .GetGrain<IGeneralWorker>(0)
                .HandleAsync(request, ct),
        };
    }

    public override Task OnDeactivateAsync(DeactivationReason reason, CancellationToken cancellationToken)
    {
        // Logs the grain's string key and the reason code before the base deactivation runs.
        logger.Info($"ComparisonGrain deactivating id={this.GetPrimaryKeyString()} reason={reason.ReasonCode}");
        return base.OnDeactivateAsync(reason, cancellationToken);
    }
}
