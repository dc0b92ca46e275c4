/*
 * Opens one channel per connection and hands it to a subclass's ConsumeFromChannel with a token
 * that fires when the caller cancels or the channel raises Closing. A cancellation is swallowed
 * once the channel has begun closing, so the method returns normally; otherwise it is rethrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Lornetec.AMQP.Connections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.AMQP.Consumers
{
    /// <summary>
    /// Base class for consuming messages from a single channel.
    /// </summary>
    /// <seealso cref="Consumer" />
    public abstract class SingleChannelConsumer : Consumer
    {
        #region Variables

        /// <summary>
        /// Forwarded unchanged, including null, to OpenChannel for every connection consumed.
        /// </summary>
        private readonly int? _messagePrefetchCount;
        #endregion Variables


        #region Constructors

        protected SingleChannelConsumer(int? messagePrefetchCount = null)
        {
            _messagePrefetchCount = messagePrefetchCount;
        }
        #endregion Constructors


        #region Methods

        protected sealed override async Task ConsumeFromConnection(Connection connection, CancellationToken cancellationToken)
        {
            using (var channel = connection.OpenChannel(_messagePrefetchCount))
            using (var channelClosingCancellation = new CancellationTokenSource())
            {
                void OnChannelClosing(object sender, ClosingEventArgs args)
                {
                    try
                    {
                        // Closing may still fire after the using block has disposed this source,
                        // so ObjectDisposedException is ignored.
                        channelClosingCancellation.Cancel();
                    }
                    catch (ObjectDisposedException)
                    {

                    }
                }

                channel.Closing += OnChannelClosing;

                try
                {
                    await ConsumeFromChannel(channel, cancellationToken.Or(channelClosingCancellation.Token)).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // A close ends consumption normally; only caller cancellation propagates.
                    if (!channelClosingCancellation.IsCancellationRequested)
                        throw;
                }
                finally
                {
                    // Detaches the handler before the channel and token source are disposed.
                    channel.Closing -= OnChannelClosing;
                }
            }
        }
        protected abstract Task ConsumeFromChannel(Connection.Channel channel, CancellationToken cancellationToken);
        #endregion Methods
    }
}
