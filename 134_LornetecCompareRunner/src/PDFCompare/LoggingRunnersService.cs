/*
 * Wraps another IRunnersService and logs each request passed to Run or RunAsync before forwarding
 * it unchanged with its token. Because logging comes first, a request is logged even when the
 * inner call throws. StartPools, Reload and Dispose go straight to the wrapped service.
 */
namespace Lornetec.CompareRunner.PDFCompare {


public sealed class LoggingRunnersService : IRunnersService, System.IDisposable {
    static readonly log4net.ILog s_logger = log4net.LogManager.GetLogger( typeof( LoggingRunnersService ) );

    IRunnersService _inner;

    public LoggingRunnersService( IRunnersService inner ) => _inner = inner;
    public void StartPools( RunnerConfig runnerConfig ) => _inner.StartPools( runnerConfig );
    public void Reload( RunnerConfig config ) => _inner.Reload( config );

    public System.Threading.Tasks.Task<TResponse> RunAsync<TResponse>( Lornetec.DesktopCommunicationUtils.Messages.RequestBase request, System.Threading.CancellationToken cancellationToken = default ) where TResponse : Lornetec.DesktopCommunicationUtils.Messages.ResponseBase {
        Lornetec.CompareRunner.Messages.RequestLogging.LogIncomingRequest(s_logger, request);
        return _inner.RunAsync<TResponse>( request, cancellationToken );
    }

    public TResponse Run<TResponse>( Lornetec.DesktopCommunicationUtils.Messages.RequestBase request, System.Threading.CancellationToken cancellationToken = default ) where TResponse : Lornetec.DesktopCommunicationUtils.Messages.ResponseBase {
        Lornetec.CompareRunner.Messages.RequestLogging.LogIncomingRequest(s_logger, request);
        return _inner.Run<TResponse>( request, cancellationToken );
    }

    /// <summary>
    /// Disposing the wrapper disposes the wrapped service, so the wrapper owns it once constructed.
    /// </summary>
    public void Dispose() => _inner.Dispose();
}

}
