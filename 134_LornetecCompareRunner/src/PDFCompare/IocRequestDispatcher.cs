/*
 * Runs each request on a thread-pool task inside a request-scoped container started from the
 * shared container. RequestHandler is resolved from that scope and does the work.
 */
namespace Lornetec.CompareRunner.PDFCompare {


public sealed class IocRequestDispatcher : Lornetec.CompareRunner.Grains.Contracts.IRequestDispatcher {
	readonly Lornetec.Ioc.IocContainer _container;

	public IocRequestDispatcher( Lornetec.Ioc.IocContainer container ) => _container = container;

	public System.Threading.Tasks.Task<Lornetec.DesktopCommunicationUtils.Messages.ResponseBase> HandleAsync(
			Lornetec.DesktopCommunicationUtils.Messages.RequestBase request,
			System.Threading.CancellationToken cancellationToken ) {
		// The token also goes to Task.Run, so a token cancelled before the task starts means the
		// handler never runs.
		return System.Threading.Tasks.Task.Run(
				() => {
					using var workerContainer = RequestScope.Start( _container, request );
					return workerContainer.Get<RequestHandler>().Handle(
					request,
					cancellationToken
				);
				},
				cancellationToken: cancellationToken);
	}
}

}
