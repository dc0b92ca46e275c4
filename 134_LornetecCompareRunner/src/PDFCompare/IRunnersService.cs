using System;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.DesktopCommunicationUtils.Messages;

namespace Lornetec.CompareRunner.PDFCompare;

/// <summary>
/// Service for running one or more tasks as an asynchronous Job with task limiting.
/// </summary>
public interface IRunnersService : IDisposable
{
    /// <summary>
    /// Start the runner pools
    /// </summary>
    /// <param name="runnerConfig"></param>
    void StartPools(RunnerConfig runnerConfig);

    /// <summary>
    /// Reloads the runners.
    /// </summary>
    void Reload(RunnerConfig config);

    /// <summary>
    /// Runs a task using the runner with the specified request and allows you to specify cancellation.
    /// </summary>
    /// <typeparam name="TResponse"></typeparam>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<TResponse> RunAsync<TResponse>(RequestBase request, CancellationToken cancellationToken = default(CancellationToken)) where TResponse : ResponseBase;


    /// <summary>
    /// Runs a task using the runner with the specified request and allows you to specify cancellation.
    /// </summary>
    /// <typeparam name="TResponse"></typeparam>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    TResponse Run<TResponse>(RequestBase request, CancellationToken cancellationToken = default(CancellationToken)) where TResponse : ResponseBase;
}
