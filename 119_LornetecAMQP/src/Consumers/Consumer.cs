/*
 * Base for consumers that keep consuming until either a caller-supplied token or the connection's
 * Closing event cancels them. Consume subscribes to Closing, combines both cancellation sources
 * into one token and awaits the subclass's ConsumeFromConnection. It unsubscribes when that task
 * ends. Cancellation caused by the connection closing ends the call quietly.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.AMQP.Connections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.AMQP.Consumers
{
    public abstract class Consumer
    {
        public Task Consume(Connection connection)
        {
            return Consume(connection, cancellationToken: null);
        }

        public async Task Consume(Connection connection, CancellationToken? cancellationToken)
        {
            // Create a source whose cancellation token is tripped by 
            // either the provided cancellation token (if any) or by
            // the connection closing (if the consumer is still active).
            using (var cancellationSource = new CancellationTokenSource())
            {
                void onClosing(object sender, EventArgs args)
                {
                    try
                    {
                        // The handler can run while the source is being disposed at the end of
                        // Consume; a disposed source throws here, and that exception is ignored.
                        cancellationSource.Cancel();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }

                connection.Closing += onClosing;
                try
                {
                    try
                    {
                        // An OperationCanceledException is swallowed only when the local source
                        // has been cancelled, which here means the connection closed; cancellation
                        // from the caller's token alone propagates to whoever awaits Consume.
                        await ConsumeFromConnection(connection,
                            cancellationToken.Or(cancellationSource.Token));
                    }
                    catch (OperationCanceledException) when
                    (cancellationSource.IsCancellationRequested)
                    {
                    }
                }
                finally
                {
                    // Unsubscribing before the using block disposes the source keeps later Closing
                    // events from reaching this call's handler.
                    connection.Closing -= onClosing;
                }
            }
        }

        /// <summary>
        /// Implementations must watch the token, since it is the only way a closing connection or
        /// the caller can stop them.
        /// </summary>
        protected abstract Task ConsumeFromConnection(Connection connection, CancellationToken cancellationToken);
    }
}
