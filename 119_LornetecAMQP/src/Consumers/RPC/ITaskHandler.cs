using System.Threading;
using System.Threading.Tasks;
using Lornetec.AMQP.Connections;

namespace Lornetec.AMQP.Consumers.RPC
{
	/// <summary>
	/// An interface for a component capable of executing AMQP RPC requests
	/// </summary>
	public interface ITaskHandler
	{
		/// <summary>
		/// Handles a request from the message broker
		/// </summary>
		/// <param name="message">The message containing the request body and metadata</param>
		/// <param name="cancellationToken">A cancellation token used to signal that the execution of the request should be halted</param>
		Task<Reply> HandleAmqpMessage(Message message, CancellationToken cancellationToken);

		/// <summary>
		/// The maximum number of tasks that can be handled by this task handler concurrently
		/// </summary>
		int? ConcurrentTaskLimit { get; }
	}
}
