/*
 * Consumes messages from one exchange and routing key over a single channel, passes each delivery
 * to the subclass's HandleMessage, and turns the returned Response into channel actions and, when
 * asked, a stop of the subscription. ConsumeFromChannel subscribes and forwards the subscription's
 * connect, disconnect and cancel events. It then picks a sequential loop when the concurrency
 * limit is 1, or otherwise a producer task and a drainer task. The producer starts handlers, gated
 * by a semaphore sized to the limit, and the drainer applies finished responses from a shared
 * queue. A counting semaphore pairs each queued response with one release, and a token source
 * tells the drainer that no more responses will come. HandleMessageSafely turns handler failures
 * into reject-and-destroy responses, so both paths see either a Response or, on cancellation,
 * null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.AMQP.Connections;
using Lornetec.Monitoring;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.AMQP.Consumers
{
    /// <summary>
    /// Subclasses supply only HandleMessage; the consuming loop itself is sealed in
    /// ConsumeFromChannel.
    /// </summary>
    public abstract class SubscriptionConsumer : SingleChannelConsumer
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SubscriptionConsumer));

        private readonly string _exchange;
        private readonly string _routingKey;
        /// <summary>
        /// Inverse of the constructor's exclusive flag; it is passed to SubscribeTo and used in the
        /// log lines to name the queue kind.
        /// </summary>
        private readonly bool _queueIsShared;
        /// <summary>
        /// Set from durable; when a cancel for a deleted queue arrives and this is true, the cancel
        /// is reported as an error instead of being logged as a normal stop.
        /// </summary>
        private readonly bool _recoversWhenQueueCanceled;
        /// <summary>
        /// Null means no limit: no gating semaphore is created and handlers start as fast as
        /// messages arrive. A value of 1 selects the sequential loop; 3 lets at most three handlers
        /// run at once. Zero or a negative value makes the SemaphoreSlim constructor throw when the
        /// parallel path starts.
        /// </summary>
        private readonly int? _concurrentMessageProcessingLimit;

        public string Exchange => this._exchange;
        public string RoutingKey => this._routingKey;
        public bool QueueIsShared => this._queueIsShared;
        public bool RecoversWhenQueueDeleted => this._recoversWhenQueueCanceled;
        public int? ConcurrentMessageProcessingLimit => this._concurrentMessageProcessingLimit;

        /// <summary>
        /// An exclusive subscription gets a private queue; a durable one redeclares its queue
        /// after the queue has been deleted.
        /// </summary>
        protected SubscriptionConsumer(string exchange, string routingKey, bool exclusive, bool durable, int? concurrentMessageProcessingLimit)
        {
            this._exchange = exchange;
            this._routingKey = routingKey;
            this._queueIsShared = !exclusive;
            this._recoversWhenQueueCanceled = durable;
            this._concurrentMessageProcessingLimit = concurrentMessageProcessingLimit;
        }

        /// <summary>
        /// Sender is the subscription; Connected is raised once directly from ConsumeFromChannel
        /// and afterwards whenever the subscription raises its own Connected.
        /// </summary>
        public event EventHandler Connected;
        public event EventHandler Disconnected;

        /// <summary>
        /// Must return a non-null Response; a null result or a thrown exception is replaced by a
        /// reject-and-destroy response in HandleMessageSafely.
        /// </summary>
        protected abstract Task<Response> HandleMessage(DeliveredMessage message, CancellationToken cancellationToken);
        
        private static int? MessageProcessingMetadataTasksLimitForMessageProcessingLimit(int? messageProcessingLimit)
        {
            var processingLimitPlusOne = messageProcessingLimit + 1;
            var oneFourthOfProcessingLimitPlusOne = (messageProcessingLimit + 1) / 4;
            return processingLimitPlusOne +
                   Utils.Min(oneFourthOfProcessingLimitPlusOne, 4);
        }

        protected sealed override async Task ConsumeFromChannel(Connection.Channel channel, CancellationToken cancellationToken)
        {
            // The subscription is disposed when this block ends by return or exception; disposing
            // it from the loops below is also how a stop request ends consumption.
            using (var subscription = channel.SubscribeTo(this._exchange, this._routingKey, this._queueIsShared, true))
            {
                try
                {
                    // These registrations carry later connection changes and cancels; the initial
                    // connection is reported by calling the handler directly below, with the
                    // subscription as sender.
                    subscription.Connected += this.OnSubscriptionConnected;
                    subscription.Disconnected += this.OnSubscriptionDisconnected;
                    subscription.Canceled += this.OnSubscriptionCanceled;
                    
                    var queueTypeString = (this._queueIsShared ? "shared" : "exclusive") + " queue";
                    var connectedMessage = "Consumer is subscribed on exchange=\"" + this._exchange + "\" for routingKey=\"" +
                        this._routingKey + "\", using " + queueTypeString + "=\"" + subscription.Queue + "\".";
                    
                    SubscriptionConsumer.Logger.Debug(connectedMessage);
                    this.OnSubscriptionConnected(subscription, EventArgs.Empty);

                    // Exactly 1 picks the sequential loop; null or any other value goes to the
                    // parallel producer/drainer pair.
                    if (this._concurrentMessageProcessingLimit == 1)
                        await this.ProcessIncomingMessagesUsingPerThreadSignaling(channel, subscription, cancellationToken);
                    else
                        await this.ProcessIncomingMessages(channel, subscription, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is logged and rethrown for the caller; a normal return reaches
                    // the Info line below instead, which happens when the subscription closed or a
                    // handler asked to stop.
                    SubscriptionConsumer.Logger.Debug($"Consumer for {(this._queueIsShared ? "shared" : "exclusive")} queue \"{subscription.Queue}\" has been canceled.");
                    throw;
                }

                SubscriptionConsumer.Logger.Info($"Consumer for {(this._queueIsShared ? "shared" : "exclusive")} queue \"{subscription.Queue}\" has stopped (without being canceled).");
            }
        }

        private void OnSubscriptionDisconnected(object sender, EventArgs args)
        {
            this.Disconnected?.Invoke(sender, args);
        }

        private void OnSubscriptionConnected(object sender, EventArgs args)
        {
            this.Connected?.Invoke(sender, args);
        }

        private void OnSubscriptionCanceled(object sender, CanceledEventArgs args)
        {
            // The sender is cast without a check, so this handler relies on being attached only to
            // Subscription events, as ConsumeFromChannel does.
            var subscription = (Subscription)sender;
            var argsNotNull = args.AssertNotNull();
            switch (argsNotNull.Reason)
            {
                case CanceledEventArgs.CancelReason.ChannelIsClosing:
                case CanceledEventArgs.CancelReason.SubscriptionIsDisposed:
                    SubscriptionConsumer.Logger.Debug(
                        $"Consumer subscribed via {(this.QueueIsShared ? "shared" : "exclusive")} queue \"{subscription.Queue}\" has been canceled. The subscription has been closed, and the consumer is cleaning up...");
                    break;
                // This guarded case must precede the unguarded QueueWasDeleted case, which matches
                // every deletion. It returns early and skips the informational log that a
                // non-durable subscription gets.
                case CanceledEventArgs.CancelReason.QueueWasDeleted when this.RecoversWhenQueueDeleted:
                    const string message = "Our subscription was canceled because it's queue was deleted, but it's supposed to automatically recover when that happens.";
                    Logger.Error(message);
                    Track.Instance.CaptureMessage(message, MonitoringMsgLevel.Error,
                        new Dictionary<string, object>
                        {
                            ["Exchange"] = this.Exchange,
                            ["RoutingKey"] = this.RoutingKey,
                            ["QueueIsShared"] = this.QueueIsShared,
                            ["Queue"] = subscription.Queue
                        });
                    return;
                case CanceledEventArgs.CancelReason.QueueWasDeleted:
                    SubscriptionConsumer.Logger.Info($"Subscription using {(this.QueueIsShared ? "shared" : "exclusive")} queue \"{subscription.Queue}\" was interrupted because a peer deleted the queue. The consumer is finishing up, then stopping...");
                    break;
                // Any other reason value throws from inside the event handler.
                default:
                    throw new ArgumentOutOfRangeException(nameof(args));
            }
        }
        
        private async Task ProcessIncomingMessages(Connection.Channel channel, Subscription subscription, CancellationToken cancellationToken)
        {
            SubscriptionConsumer.Logger.Debug($"Consumer is processing packets from {(this.QueueIsShared ? "shared" : "exclusive")} queue \"{subscription.Queue}\" in parallel (" +
                                      (this._concurrentMessageProcessingLimit != null ? $"up to {this._concurrentMessageProcessingLimit.Value} messages at once" : "as many messages at once as possible") + 
                                      ")...");
            // Handler continuations enqueue finished responses here; ProcessResponses is the only
            // reader.
            var processedResponses = new ConcurrentQueue<Response>();
            // Starts at 0 and is released once per enqueued response, so its count tracks how many
            // responses are waiting to be applied.
            using (var responseSemaphore = new SemaphoreSlim(0))
            {
                // Canceled by the producer once it has stopped and its handlers have completed; it
                // tells the drainer to empty the queue and quit, separately from the consumer's
                // own token.
                using (var messagesFinishedCancellationTokenSource = new CancellationTokenSource())
                {
                    try
                    {
                        // Both tasks normally end by throwing OperationCanceledException: the
                        // producer when the subscription yields no more messages, and the drainer
                        // once the queue is empty after the finish signal.
                        await Task.WhenAll(this.ProcessIncomingMessages(subscription, responseSemaphore,
                            processedResponses, messagesFinishedCancellationTokenSource, cancellationToken), ProcessResponses(channel, subscription, responseSemaphore, processedResponses, messagesFinishedCancellationTokenSource.Token));
                    }
                    catch (OperationCanceledException)
                    {
                        // Only cancellation of the consumer's own token propagates; an end caused
                        // by the subscription closing returns normally.
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
            }
        }

        private async Task ProcessIncomingMessages(Subscription subscription, SemaphoreSlim responseSemaphore, ConcurrentQueue<Response> responseQueue, CancellationTokenSource messagesFinishedCancellationTokenSource, CancellationToken cancellationToken)
        {
            try
            {
                // Maps each handler task to its continuation so the catch below can wait on the
                // continuations still pending; each continuation removes its own entry.
                var messageHandlerTasks = new ConcurrentDictionary<Task, Task>();
                using (var messageProcessingSemaphore
                    = this._concurrentMessageProcessingLimit == null ? null : new SemaphoreSlim(this._concurrentMessageProcessingLimit.Value, this._concurrentMessageProcessingLimit.Value))
                {
                    try
                    {
                        while (true)
                        {
                            // A slot is taken before asking for the next message. With a limit of
                            // 3, a fourth message is not fetched until one of three running
                            // handlers finishes and its continuation releases the slot.
                            if (messageProcessingSemaphore != null)
                                await messageProcessingSemaphore.WaitAsync(cancellationToken).AssertNotNull();
                            var message = await subscription.NextMessage(cancellationToken);
                            // Turning a closed subscription into OperationCanceledException sends
                            // it through the same catch as real cancellation, which waits for
                            // running handlers.
                            if (message == null) // If our subscription is closed, the task for the subscription will complete with no value. 
                                throw new OperationCanceledException();
                            // else -- message != null
                            var messageProcessingTask = this.HandleMessageSafely(message, cancellationToken);
                            // Runs as the continuation of each handler task. It frees the slot
                            // first, then enqueues the response before releasing the semaphore, so
                            // a drainer woken by this release finds an item. A null response from
                            // a canceled handler is dropped without a release.
                            void GetResultOfMessageProcessing(Task<Response> task)
                            {
                                messageProcessingSemaphore?.Release();
                                // Handler exceptions are caught inside HandleMessageSafely, so
                                // Result here yields a response or null.
                                var response = task.AssertNotNull().Result;
                                if (response != null)
                                {
                                    responseQueue.Enqueue(response);
                                    responseSemaphore.Release();
                                }
                                Assert.That(messageHandlerTasks.TryRemove(messageProcessingTask), "removed");
                            }
                            // CancellationToken.None keeps the continuation from being skipped
                            // during shutdown, since it is what frees the slot and queues the
                            // response.
                            var processedResponse = messageProcessingTask.ContinueWith(GetResultOfMessageProcessing, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Current);
                            messageHandlerTasks[messageProcessingTask] = processedResponse;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Waiting on a snapshot of the pending continuations means every running
                        // handler's response is queued before the finish signal in finally is
                        // raised.
                        await Task.WhenAll(messageHandlerTasks.Values.ToArray().AssertNotNull());
                        throw;
                    }
                }
            }
            finally
            {
                // Runs on every exit, including unexpected exceptions, so ProcessResponses is told
                // to drain and stop and the caller's Task.WhenAll can complete.
                messagesFinishedCancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Applies responses in the order they were queued, which is handler completion order, not
        /// delivery order.
        /// </summary>
        private static async Task ProcessResponses(Connection.Channel channel, Subscription subscription, SemaphoreSlim responseSemaphore, ConcurrentQueue<Response> responseQueue, CancellationToken responsesFinishedCancellationToken)
        {
            while (true)
            {
                Response response;
                // (1) Wait for our messages to be handled.
                if (responsesFinishedCancellationToken.IsCancellationRequested)
                {
                    // After the finish signal the queue is drained without waiting; the first
                    // empty dequeue ends the task with OperationCanceledException.
                    if (!responseQueue.TryDequeue(out response))
                        throw new OperationCanceledException(responsesFinishedCancellationToken);
                }
                else
                {
                    try
                    {
                        // A cancel during the wait is caught below and loops back into the
                        // draining branch, so responses queued just before the signal are still
                        // applied.
                        await responseSemaphore.WaitAsync(responsesFinishedCancellationToken).AssertNotNull();
                        if (!responseQueue.TryDequeue(out response))
                        {
                            // This should not happen while every release follows an enqueue; it is
                            // reported, and the loop goes on to the next wait.
                            response = null;
                            Assert.That(false, "We should always be able to dequeue a Response in this case.");
                            Track.Instance.CaptureMessage("We should have been able to dequeue a Response, but couldn't. We're probably in an invalid state now.", MonitoringMsgLevel.Fatal, default(TrackData), default(TrackMetadata));
                        }
                    }
                    catch (OperationCanceledException) {
                        continue;
                    }
                }
                
                if (response == null)
                    continue;

                // (3) Handle the response.
                if (response.ConsumerAction != null)
                {
                    // Both stop kinds are handled alike here. Disposing the subscription closes
                    // it, which leads the producer into the same shutdown as a closed
                    // subscription. An unknown kind also stops consuming and is reported.
                    switch (response.ConsumerAction)
                    {
                        case Response.ConsumerActionKind.StopConsuming:
                        case Response.ConsumerActionKind.StopConsumingAndCancelActiveMessageHandlers:
                            subscription.Dispose();
                            break;
                        default:
                            subscription.Dispose();
                            Track.Instance.CaptureMessage("Unknown value of response.ConsumerAction encountered.", MonitoringMsgLevel.Error, new Dictionary<string, object>{["response.ConsumerAction"] = response.ConsumerAction});
                            break;
                    }
                }
                
                // Channel actions still run after a stop request, so the response that asked to
                // stop has its own actions applied. They run in sequence order while
                // channel.DisposeLock is held, with the Disposed check made under the same lock.
                lock (channel.DisposeLock)
                {
                    Assert.That(!channel.Disposed, "!channel.Disposed");
                    foreach (ChannelAction channelAction in response.ChannelActionSequence)
                        channelAction.Apply(channel);
                }
            }
        }

        /// <summary>
        /// Returns null only when the handler threw OperationCanceledException and the consumer's
        /// token is canceled; callers then apply no channel action for that message. Every other
        /// failure becomes a reject-and-destroy response for the message.
        /// </summary>
        private async Task<Response> HandleMessageSafely(DeliveredMessage message, CancellationToken cancellationToken)
        {
            try
            {
                var response = await this.HandleMessage(message, cancellationToken);
                // A null from the handler breaks its contract; it is asserted, logged, reported
                // and replaced.
                if (response == null)
                {
                    Assert.That(false, "HandleMessage invalidly gave us a null Response.");
                    SubscriptionConsumer.Logger.Error("HandleMessage gave us a null response for the DeliveredMessage. Message contents:\n" + message.MessageDescription());
                    Track.Instance.CaptureMessage("HandleMessage invalidly gave us a null Response.", MonitoringMsgLevel.Fatal, new Dictionary<string, object>{["message"] = message.MessageDescription()});
                    return new Response().RejectAndDestroy(message);
                }
                return response;
            }
            catch (OperationCanceledException exception)
            {
                if (cancellationToken.IsCancellationRequested)
                    return null;
                // A cancellation the consumer did not request is treated as a handler failure.
                SubscriptionConsumer.Logger.Error("Unexpected OperationCanceledException thrown by HandleMessage. Message contents:\n" + message.MessageDescription());
                Track.Instance.CaptureException(exception, new Dictionary<string, object>{["message"] = message.MessageDescription()});
                return new Response().RejectAndDestroy(message);
            }
            catch (Exception exception)
            {
                // Other exceptions are reported to monitoring only, not written to the log.
                Track.Instance.CaptureException(exception, new Dictionary<string, object>{["message"] = message.MessageDescription()});
                return new Response().RejectAndDestroy(message);
            }
        }
        
        /// <summary>
        /// Processes messages one at a time; used when the concurrent processing limit is set to 1.
        /// </summary>
        private async Task ProcessIncomingMessagesUsingPerThreadSignaling(Connection.Channel channel, Subscription subscription, CancellationToken cancellationToken)
        {
            SubscriptionConsumer.Logger.Debug($"Consumer is processing packets from {(this.QueueIsShared ? "shared" : "exclusive")} queue \"{subscription.Queue}\" sequentially, because the concurrent processing limit is set to 1...");
            while (true)
            {
                var message = await subscription.NextMessage(cancellationToken);
                // A closed subscription ends the loop; whether that counts as cancellation is
                // decided after the loop.
                if (message == null)
                    break;

                // A message received while cancellation is requested is not handled.
                cancellationToken.ThrowIfCancellationRequested();

                var responseTask = this.HandleMessageSafely(message, cancellationToken);
                // Awaiting here before the next NextMessage keeps one message in flight at a time,
                // so responses are applied in delivery order.
                var response = await responseTask;

                // Null means the handler was canceled along with the consumer; nothing is applied
                // for that message.
                if (response != null)
                {
                    if (response.ConsumerAction != null)
                    {
                        switch (response.ConsumerAction.Value)
                        {
                            case Response.ConsumerActionKind.StopConsuming:
                            case Response.ConsumerActionKind.StopConsumingAndCancelActiveMessageHandlers:
                                // Disposing here makes the next NextMessage call end the loop,
                                // after this response's channel actions below have been applied.
                                subscription.Dispose();
                                break;
                           default:
                                subscription.Dispose();
                                Track.Instance.CaptureMessage("Unknown ConsumerAction encountered.", MonitoringMsgLevel.Fatal, new Dictionary<string, object>{["response.ConsumerAction.Value"] = response.ConsumerAction.Value});
                                break; 
                        }
                    }
                    // Applied in sequence order on this loop, after any stop above.
                    foreach (ChannelAction channelAction in response.ChannelActionSequence)
                        channelAction.Apply(channel);
                }
            }

            // A loop ended by consumer cancellation becomes OperationCanceledException for
            // ConsumeFromChannel; a loop ended by the subscription closing on its own returns
            // normally.
            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
