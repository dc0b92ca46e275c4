using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.AMQP.Internal;
using Lornetec.Monitoring;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using RabbitMQ.Client.Exceptions;
using RabbitMQ.Client.Framing;
using Exception = System.Exception;

namespace Lornetec.AMQP.Connections
{
	/// <summary>
	/// A subscription to messages being sent to a queue, bound to an exchange with a particular routing key
	/// </summary>
	public class Subscription : DisposableBase
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(Subscription));

		private readonly object _canceledLock = new object();
		private readonly Connection.Channel _channel;
		private readonly IModel _model;
		private readonly EventingBasicConsumer _basicConsumer;
		private readonly SemaphoreSlim _queueSemaphore;
		private readonly ConcurrentQueue<DeliveredMessage> _queuedMessages;
		private int _cancelled;
		private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

		/// <summary>
		/// The name of the exchange the queue is bound to
		/// </summary>
		public string Exchange { get; }

		/// <summary>
		/// The routing key used when binding the queue to its exchange
		/// </summary>
		public string RoutingKey { get; }

		/// <summary>
		/// The name of the queue
		/// </summary>
		public string Queue { get; }

		/// <summary>
		/// True if this queues is shared amongst multiple processes (across multiple machines), and can have a persistent
		/// name. I.e. the queue will survive process restarts
		/// </summary>
		public bool QueueIsShared { get; }

		/// <summary>
		/// True if this queue should be redeclared and setup again after is has been deleted. (E.g. it has expired due to
		/// being unused for too long). We will not automatically recover the queue if this property is set to false.
		///
		/// Even if RecoversWhenQueueDeleted is true, the underlying IModel may not be reused to recover a queue after it has been
		/// deleted. Thus, the connection will be lost when the queue is deleted. Any pending tasks will continue until the model
		/// has been closed properly, but no new messages will be possible.
		/// </summary>
		public bool RecoversWhenQueueDeleted { get; }

		/// <summary>
		/// True, while the subscription is active and can receive messages
		/// </summary>
		public bool IsActive => !IsCanceled;

		/// <summary>
		/// True if the connection has been canceled, which means that no more messages can be received
		/// </summary>
		public bool IsCanceled => Volatile.Read(ref _cancelled) != 0 || Disposed;

		private event EventHandler<CanceledEventArgs>? _canceled;

		/// <summary>
		/// Notified when the subscription has been canceled
		/// </summary>
		public event EventHandler<CanceledEventArgs> Canceled
		{
			add
			{
				lock (_canceledLock)
				{
					_canceled += value;
				}
			}

			remove
			{
				lock (_canceledLock)
				{
					_canceled -= value;
				}
			}
		}

		/// <summary>
		/// Waits for the next message on this subscription to become available
		/// </summary>
		/// <exception cref="OperationCanceledException">Thrown if the operation was canceled by any means</exception>
		public Task<DeliveredMessage> NextMessage()
			=> NextMessage(cancellationToken: null);

		/// <summary>
		/// Waits for the next message on this subscription to become available
		/// </summary>
		/// <param name="cancellationToken">A cancellation token that, if provided, can be used to cancel the operation</param>
		/// <exception cref="OperationCanceledException">Thrown if the operation was canceled by any means</exception>
		public Task<DeliveredMessage> NextMessage(CancellationToken? cancellationToken)
			=> NextMessageInternal(cancellationToken ?? CancellationToken.None);

		/// <summary>
		/// Notifies when the connection has been established for this subscription.
		///
		/// This event will be called when the subscription has been successfully established and is ready to receive messages.
		/// Additionally, this event will be called each time that the subscription has automatically gone through a reconnection
		/// </summary>
		public event EventHandler? Connected;

		/// <summary>
		/// Notifies when the connection has been lost for this subscription.
		///
		/// Notice, this event will be called as soon as the subscription has been closed and is no longer able to receive messages.
		///
		/// For persistent connections, the lifetime of this property and its subscribers is limited to a single connection. After
		/// the connection dies and it is restored, the subscriber collection will not be restored, and you will have to subscribe
		/// again.
		/// </summary>
		public event EventHandler? Disconnected;

		internal static Subscription Create(Connection.Channel channel, IModel model, string exchange, string routingKey, bool queueIsShared, bool recoversWhenQueueDeleted)
		{
			// Shared queues get a stable name so every process binds the same queue and it
			// survives restarts; private queues get a GUID suffix so each instance owns its own,
			// e.g. "orders.created.3f2a…".
			var uniqueQueueName = queueIsShared ? $"{exchange}.{routingKey}" : $"{exchange}.{routingKey}.{Guid.NewGuid()}";

			return new Subscription(channel: channel, model: model, exchange: exchange, routingKey: routingKey, queue: uniqueQueueName, queueIsShared: queueIsShared, recoversWhenQueueDeleted: recoversWhenQueueDeleted);
		}

		private Subscription(Connection.Channel channel, IModel model, string exchange, string routingKey, string queue, bool queueIsShared, bool recoversWhenQueueDeleted)
		{
			// ReSharper disable All
			Exchange = exchange;
			RoutingKey = routingKey;
			Queue = queue;
			QueueIsShared = queueIsShared;
			RecoversWhenQueueDeleted = recoversWhenQueueDeleted;
			// ReSharper restore All

			_channel = channel;
			_model = model;

			_basicConsumer = new EventingBasicConsumer(_model);

			// Runs once, when Cancel fires the token. Holding the channel's dispose lock and
			// checking Disposed keeps BasicCancel from being sent on a channel that is being torn
			// down.
			_cancellationTokenSource.Token.Register(() =>
			{
				lock (_channel.DisposeLock)
				{
					if (_channel.Disposed || !_basicConsumer.IsRunning)
						return;

					_model.BasicCancel(_basicConsumer.ConsumerTag);
					Disconnected?.Invoke(this, EventArgs.Empty);
				}
			});

			// Handlers are attached before the first BasicConsume so no delivery or cancel
			// notification is missed.
			_basicConsumer.Received += ConsumerOnReceived;
			_basicConsumer.ConsumerCancelled += OnConsumerCancelled;
			_basicConsumer.Shutdown += OnShutdown;

			// Starts at zero: each delivery releases one slot, so the slot count always matches
			// the messages waiting in _queuedMessages.
			_queueSemaphore = new SemaphoreSlim(0);
			_queuedMessages = new ConcurrentQueue<DeliveredMessage>();

			// Blocks the constructor until the queue is declared, bound and consumed, retrying
			// every 30 seconds with no upper limit while the channel is not disposed.
			EstablishConnection();
		}

		private void EstablishConnection()
		{
			var attempt = 1;
			var connected = false;

			while (!connected && !_channel.Disposed)
			{
				connected = TryEstablishConnection(attempt);

				// Blocking wait; the caller's thread is held for the whole delay.
				if (!connected)
					Task.Delay(TimeSpan.FromMilliseconds(30000)).Wait();

				attempt++;
			}
		}

		private bool TryEstablishConnection(int attempt)
		{
			try
			{
				lock(_channel.DisposeLock)
				{
					if (!_channel.Disposed)
					{
						// Declaring the queue before the exchange is allowed because the bind
						// comes last and needs both to exist.
						Assert.That(_model.IsOpen, "Cannot bind to the queue as the model instance is not Open");

						// Private queues are exclusive and auto-deleted so they vanish with the
						// connection; shared ones persist across consumers.
						_model.QueueDeclare(queue: Queue, durable: true, exclusive: !QueueIsShared, autoDelete: !QueueIsShared);
						_model.ExchangeDeclare(exchange: Exchange, type: ExchangeType.Topic, durable: true);
						_model.QueueBind(queue: Queue, exchange: Exchange, routingKey: RoutingKey);

						// Manual acknowledgement: messages stay unacknowledged on the broker until
						// the consumer acks them.
						_model.BasicConsume(Queue, autoAck: false, consumer: _basicConsumer);

						Connected?.Invoke(this, EventArgs.Empty);
						Logger.Debug("AMQP connection established");

						return true;
					}
				}

				// A disposed channel counts as a failed attempt, and EstablishConnection then
				// stops retrying.
				return false;
			}
			catch (Exception e)
			{
				var message = "Error when trying to establish AMQP connection";
				var easyException = new AmqpConnectionException(message, e);

				Logger.Error($"{message}, attempt: [{attempt}]", e);

				var attemptString = attempt.IntToStr();
				Track.Instance.CaptureException(easyException, new TrackData(new Dictionary<string, string> {
					{ "attemptNr", attemptString }
				}));

				return false;
			}
		}

		protected override void PerformDispose(bool disposing)
		{
			if (disposing)
			{
				// Runs before the Received handler is removed and the semaphore is disposed, so
				// pending waiters are released through the cancellation token first.
				OnConnectionClosed(connectionDropped: false);

				_basicConsumer.Received -= ConsumerOnReceived;

				_queueSemaphore?.Dispose();
			}
		}

		private void ConsumerOnReceived(object sender, BasicDeliverEventArgs basicDeliverEventArgs)
		{
			_queuedMessages.Enqueue(basicDeliverEventArgs.AssertNotNull().ToMessage());
			// Enqueue before Release so a woken waiter always finds the message.
			_queueSemaphore.Release();
		}

		private void OnConsumerCancelled(object x, ConsumerEventArgs consumerEventArgs)
		{
			HandleQueueDeleted();
		}

		private void OnShutdown(object sender, ShutdownEventArgs e)
		{
			OnConnectionClosed(connectionDropped: true);
		}

		private void NotifyCanceledSubscribers(bool connectionDropped)
		{
			_canceled?.SafeInvoke(this, new CanceledEventArgs(this, connectionDropped ? CanceledEventArgs.CancelReason.ChannelIsClosing : CanceledEventArgs.CancelReason.SubscriptionIsDisposed), ex => Track.Instance.CaptureException(ex));
		}

		private void NotifyCanceledSubscribersOnQueueDeleted()
		{
			_canceled?.SafeInvoke(this, new CanceledEventArgs(this, CanceledEventArgs.CancelReason.QueueWasDeleted), ex => Track.Instance.CaptureException(ex));
		}

		private bool Cancel()
		{
			// Only the first caller flips the flag, so cancel handlers, events and the token fire
			// at most once.
			if (Interlocked.Exchange(ref _cancelled, 1) != 0)
				return false;

			// Detached so that the broker-side cancel triggered by the token does not re-enter
			// HandleQueueDeleted or OnConnectionClosed.
			_basicConsumer.ConsumerCancelled -= OnConsumerCancelled;
			_basicConsumer.Shutdown -= OnShutdown;
			_cancellationTokenSource.Cancel();

			return true;
		}

		private void OnConnectionClosed(bool connectionDropped)
		{
			if (!Cancel())
				return;

			Disconnected?.Invoke(this, EventArgs.Empty);
			NotifyCanceledSubscribers(connectionDropped);
		}

		private void HandleQueueDeleted()
		{
			// Raised on every deletion, including ones followed by recovery, so Connected fires
			// again afterwards.
			Disconnected?.Invoke(this, EventArgs.Empty);

			if (RecoversWhenQueueDeleted)
			{
				// Recovery happens under the dispose lock so disposal cannot run midway through
				// redeclaring the queue.
				lock (DisposeLock)
				{
					if (!IsCanceled)
					{
						EstablishConnection();
					}
				}

				return;
			}

			// Without recovery the deletion ends the subscription, and subscribers see
			// QueueWasDeleted instead of ConnectionDropped.
			if (!Cancel())
				return;

			NotifyCanceledSubscribersOnQueueDeleted();
		}

		private async Task<DeliveredMessage> NextMessageInternal(CancellationToken cancellationToken)
		{
			// Returns null rather than throwing once disposed or canceled, despite the documented
			// exception.
			if (Disposed)
				return null;

			if (IsCanceled)
				return null;

			cancellationToken.ThrowIfCancellationRequested();

			try
			{
				// Wakes either on a delivered message, the caller's token, or the subscription's
				// own cancellation.
				await _queueSemaphore
					.WaitAsync(cancellationToken.Or(_cancellationTokenSource.Token))
					.AssertNotNull()
					.ConfigureAwait(continueOnCapturedContext: false);
			}
			catch (OperationCanceledException) when (IsCanceled)
			{
				return null;
			}

			// A slot without a message breaks the invariant, so the subscription is treated as if
			// its queue was deleted.
			if (!_queuedMessages.TryDequeue(out var nextMessage))
			{
				Track.Instance.CaptureMessage("Failed to dequeue a message, but we acquired a semaphore slot, so it should have been possible.");
				HandleQueueDeleted();
				return null;
			}

			return nextMessage.AssertNotNull();
		}
	}
}
