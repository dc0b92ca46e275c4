/*
 * Wraps a RabbitMQ IConnection built by an injected factory, checks its settings when it is
 * created, and hands out nested Channel objects that each wrap an IModel opened on that
 * connection. Each Channel registers a teardown callback with its Connection. When the Connection
 * is disposed it raises Closing, then runs those callbacks so every registered channel disposes
 * itself and reports ConnectionDisposed, then closes the underlying connection and raises Closed.
 * Channels publish, acknowledge, reject and subscribe, each under the channel's DisposeLock after
 * a disposed check. Exceptions from close handlers and teardown callbacks are passed to
 * Track.Instance.CaptureException by way of SafeInvoke.
 */
using System;
using System.Collections.Generic;
using log4net;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using RabbitMQ.Client.Framing.Impl;
using RabbitMQ.Client.Impl;
using Lornetec.AMQP.Internal;
using Lornetec.Monitoring;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.AMQP.Connections
{
    /// <summary>
    /// Each Connection owns one underlying IConnection for its whole life; channels opened from it
    /// share that IConnection and are torn down with it.
    /// </summary>
    public class Connection
        : DisposableBase
    {
        #region Class Data

        /// <summary> Log4net logger object. </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Connection));

        #endregion Class Data

        #region Events

        /// <summary>
        /// Lock object that owns the 'lock' over the event that raises/adds/removes
        /// in the 'Closing' event body.
        /// Should always be taken after any 'DisposeLock'. 
        /// </summary>
        private readonly object ClosingEventLockObject = new object();

        /// <summary>
        /// Event raised just prior to the underlying <see cref="IConnection"/>
        /// closing.
        /// </summary>
        private EventHandler ClosingEvent;
        /// <summary>
        /// The accessors lock so that concurrent subscribe and unsubscribe calls cannot lose a
        /// handler; RaiseClosingEvent reads the field once instead of locking.
        /// </summary>
        public event EventHandler Closing
        {
            add
            {
                lock (ClosingEventLockObject)
                {
                    ClosingEvent += value;
                }
            }
            remove
            {
                lock (ClosingEventLockObject)
                {
                    ClosingEvent -= value;
                }
            }
        }

        /// <summary>
        /// Lock object that owns the 'lock' over the event that raises/adds/removes
        /// in the 'Closed' event body.
        /// Should always be taken after any 'DisposeLock'. 
        /// </summary>
        private readonly object CloseEventLockObject = new object();

        /// <summary>
        /// Event raised just after the underlying <see cref="IConnection" /> has closed.
        /// </summary>
        private EventHandler ClosedEvent;
        public event EventHandler Closed
        {
            add
            {
                lock (CloseEventLockObject)
                {
                    ClosedEvent += value;
                }
            }
            remove
            {
                lock (CloseEventLockObject)
                {
                    ClosedEvent -= value;
                }
            }
        }

        #endregion Events

        #region Public Properties

        /// <summary>
        /// Returns the URI given to the constructor, unchanged; the underlying connection was built
        /// from this same value.
        /// </summary>
        public Uri URI
        {
            get
            {
                return _uri;
            }
        }

        #endregion Public Properties

        #region Class Methods

        /// <summary>
        /// Runs four checks in order. The first three only report, through Assert.That, the logger
        /// and Track, and then carry on; only a closed connection throws. When
        /// Utils.IsTestFramework() is true, it returns before any check, including the closed
        /// check. For example, a connection with ChannelMax 256 and IsOpen true gets a warning and
        /// is still used.
        /// </summary>
        private static void AssertConnectionIsAsExpected(IConnection connection)
        {
            if (Utils.IsTestFramework())
            {
                // For unit tests, we want a 'normal' confiruation.
                return;
            }

            // Any negotiated channel limit below 1000 is reported as a warning, not an error.
            if (connection.ChannelMax < 1000)
            {
                var message = $"AMQP connection has small ChannelMax ('{connection.ChannelMax}'). This may cause issues.";
                Assert.That(false, message);
                Logger.Warn(message);
                Track.Instance.CaptureMessage("AMQP connection has non-infinite ChannelMax. This may cause issues.", MonitoringMsgLevel.Warning, new Dictionary<string, object> {{ "ChannelMax", connection.ChannelMax }});
            }

            if (connection.AutoClose)
            {
                var message = "AMQP connection should not have AutoClose set.";

                Assert.That(false, message);
                Logger.Error(message);
                Track.Instance.CaptureMessage(message, MonitoringMsgLevel.Error, null, null);	
            }

            if (!(connection is AutorecoveringConnection))
            {
                var message = "AMQP connection is not an AutorecoveringConnection. " +
                              "This will cause issues when we encounter network failures.";

                Assert.That(false, message);
                Logger.Error(message);
                Track.Instance.CaptureMessage(message, MonitoringMsgLevel.Error, null, null);	
            }

            // This is the only check that throws, so the Connection constructor fails and no
            // instance is returned.
            if(!connection.IsOpen)
            {
                Assert.That(false, "AMQP connection is unexpectedly closed.");
                Track.Instance.CaptureMessage("AMQP connection is unexpectedly closed. Aborting.", MonitoringMsgLevel.Error, null, null);
                throw new AmqpConnectionException("AMQP connection is unexpectedly closed.");
            }
        }

        #endregion Class Methods

        #region Public Methods

        /// <summary>
        /// Validation and the disposed check happen in Channel.Create and the Channel constructor.
        /// Limits outside 1 to 65535 throw ArgumentOutOfRangeException, and a disposed connection
        /// fails through ThrowIfDisposed.
        /// </summary>
        public Channel OpenChannel(int? perSubscriptionPrefetchLimit = null, int? combinedPrefetchLimit = null)
        {
            return Channel.Create(this, perSubscriptionPrefetchLimit, combinedPrefetchLimit);
        }

        #endregion Public Methods

        #region Instance Data

        private readonly IRabbitConnectionFactory _rabbitConnectionFactory;
        private readonly Uri _uri;
        /// <summary>
        /// Channel.InitChannel reads this field directly to create each IModel, so every channel
        /// rides on this one connection.
        /// </summary>
        private readonly IConnection _underlyingConnection;

        /// <summary> Actions that have been registered to perform on dispose. </summary>
        private Action _actions;

        #endregion Instance Data

        #region Public Methods

        /// <summary>
        /// Builds and checks the connection synchronously, so a closed connection makes
        /// construction throw. The three recovery and callback handlers are attached only after the
        /// checks pass.
        /// </summary>
        public Connection(Uri uri, IRabbitConnectionFactory rabbitConnectionFactory)
        {
            _uri = uri;
            _rabbitConnectionFactory = rabbitConnectionFactory;

            _underlyingConnection = CreateConnectionForURI(uri);
            _underlyingConnection.CallbackException += UnderlyingConnectionOnCallbackException;
            _underlyingConnection.RecoverySucceeded += UnderlyingConnectionOnRecoverySucceeded;
            _underlyingConnection.ConnectionRecoveryError += UnderlyingConnectionOnRecoveryFailure;
        }

        #endregion Public Methods

        #region DisposableBase

        /// <summary>
        /// The order matters. Closing handlers run first, while everything is still usable. Then
        /// the channel teardown callbacks dispose each channel's IModel before the connection under
        /// it is closed. After that the connection is closed and disposed, its handlers are
        /// unhooked, and Closed is raised last.
        /// </summary>
        protected override void PerformDispose(bool disposing)
        {
            if (disposing)
            {
                RaiseClosingEvent();

                // Each callback is a Channel.OnConnectionClosing, so every channel still
                // registered disposes itself here.
                raiseBaseDisposing();

                _underlyingConnection.Close();
                _underlyingConnection.Dispose();

                _underlyingConnection.CallbackException -= UnderlyingConnectionOnCallbackException;
                _underlyingConnection.RecoverySucceeded -= UnderlyingConnectionOnRecoverySucceeded;
                _underlyingConnection.ConnectionRecoveryError -= UnderlyingConnectionOnRecoveryFailure;

                RaiseClosedEvent();
            }
        }

        #endregion DisposableBase

        #region Event Handlers

        private void UnderlyingConnectionOnCallbackException(object sender, CallbackExceptionEventArgs callbackExceptionEventArgs)
        {
            Logger.Error("Unhandled error occurred in IConnection callback.");

            // Only reports to Track when both the event args and their exception are non-null; the
            // log line is written either way.
            if (callbackExceptionEventArgs?.Exception != null)
            {
                Track.Instance.CaptureException(callbackExceptionEventArgs.Exception, new Dictionary<string, object>()
                {
                    {"Detail", callbackExceptionEventArgs.Detail}
                });
            }
        }

        private void UnderlyingConnectionOnRecoverySucceeded(object sender, EventArgs eventArgs)
        {
            Logger.Info("The connection was dropped. Connection recovery has now succeeded.");
        }

        /// <summary>
        /// Wraps the recovery exception, which is null when the event args are null, in an
        /// AmqpConnectionException so that Track always receives a non-null exception.
        /// </summary>
        private void UnderlyingConnectionOnRecoveryFailure(object sender, ConnectionRecoveryErrorEventArgs eventArgs)
        {
            Logger.Warn("The connection was dropped. An internal error in the RabbitMQ library has occurred on recovery.");

            Track.Instance.CaptureException(
                new AmqpConnectionException("The connection was dropped. An internal error in the RabbitMQ library has occurred on recovery.", eventArgs?.Exception),
                null, null, false
            );
        }

        #endregion Event Handlers

        #region Instance Methods

        /// <summary>
        /// AssertNotNull rejects a null result from the factory before AssertConnectionIsAsExpected
        /// inspects it.
        /// </summary>
        private IConnection CreateConnectionForURI(Uri uri)
        {
            var connection = _rabbitConnectionFactory.Build(uri).AssertNotNull();
            AssertConnectionIsAsExpected(connection);

            return connection;
        }

        #region On Close Handling

        // It appears we need to take a lock around event handling in the class, at least where we share it between channels, as we observe NullRefException in certain timing scenarios.
        private readonly object TeardownDataLockObject = new object();

        /// <summary>
        /// Channel constructors add their callbacks here, and Channel.PerformDispose removes them.
        /// Both sides take TeardownDataLockObject, so combining the delegates is never interleaved.
        /// </summary>
        private void addOnClosing(Action value) { lock (TeardownDataLockObject) { _actions += value; } }
        private void removeOnClosing(Action value) { lock (TeardownDataLockObject) { _actions -= value; } }

        /// <summary>
        /// The delegate is copied to a local before invoking. Combined delegates are immutable, so
        /// a channel that calls removeOnClosing during its own disposal does not change the list
        /// being run.
        /// </summary>
        private void raiseBaseDisposing()
        {
            var actions = _actions;
            if (actions == null)
            {
                return;
            }
            actions.SafeInvoke(e => Track.Instance.CaptureException(e));
        }

        #endregion On Close Handling

        #endregion Instance Methods

        #region Overridable Methods

        /// <summary>
        /// Reading the field once into a local means a handler removed concurrently cannot turn the
        /// null check and the invoke into a null dereference.
        /// </summary>
        private void RaiseClosingEvent()
        {
            var handler = ClosingEvent;
            if (handler == null)
            {
                return;
            }
            handler.SafeInvoke(this, e => Track.Instance.CaptureException(e));
        }

        private void RaiseClosedEvent()
        {
            var handler = ClosedEvent;
            if (handler == null)
            {
                return;
            }
            handler.SafeInvoke(this, e => Track.Instance.CaptureException(e));
        }

        #endregion Overridable Methods

        /// <summary>
        /// Every public operation takes DisposeLock and calls ThrowIfDisposed first, so calls made
        /// after disposal fail instead of reaching a disposed IModel.
        /// </summary>
        public class Channel : DisposableBase
        {
            private readonly Connection _connection;
            private readonly IModel _underlyingChannel;
            /// <summary>
            /// Set only by OnConnectionClosing. It decides whether the Closing event reports
            /// ConnectionDisposed or ChannelDisposed.
            /// </summary>
            private bool _closeEventFromConnectionClosing;

            #region Send / Accept / Reject

            public void Accept(DeliveredMessage message)
            {
                lock (DisposeLock)
                {
                    ThrowIfDisposed();
                    // With multiple set to false, only this delivery tag is acknowledged, not
                    // every earlier unacknowledged tag on the channel.
                    _underlyingChannel.BasicAck(message.DeliveryTag, false);
                }
            }

            public void Reject(DeliveredMessage message, bool requeue = false)
            {
                lock (DisposeLock)
                {
                    ThrowIfDisposed();
                    // With the default requeue value of false, the broker does not put the message
                    // back on its queue.
                    _underlyingChannel.BasicReject(message.DeliveryTag, requeue);
                }
            }

            public void Send(Message message, bool expectMessageToBeDelivered = true)
            {
                lock (DisposeLock)
                {
                    ThrowIfDisposed();

                    // The mandatory flag comes from expectMessageToBeDelivered. A mandatory
                    // message that no queue can take is returned by the broker and handled by
                    // ModelOnOnBasicReturn.
                    _underlyingChannel.BasicPublish(
                        exchange: message.RoutingInformation.Exchange,
                        routingKey: message.RoutingInformation.RoutingKey,
                        mandatory: expectMessageToBeDelivered,
                        basicProperties: message.Properties.AsBasicProperties(),
                        body: message.Body);
                }
            }

            #endregion Send / Accept / Reject

            #region Events

            #region Closing

            /// <summary> Lock object that owns the 'lock' over the event that raises/adds/removes in the 'Closing' event body. </summary>
            private readonly object ClosingEventLockObject = new object();

            private EventHandler<ClosingEventArgs> ClosingEvent;
            public event EventHandler<ClosingEventArgs> Closing
            {
                add
                {
                    lock (ClosingEventLockObject)
                    {
                        ClosingEvent += value;
                    }
                }
                remove
                {
                    lock (ClosingEventLockObject)
                    {
                        ClosingEvent -= value;
                    }
                }
            }

            #endregion Closing

            #region Closed

            /// <summary> Lock object that owns the 'lock' over the event that raises/adds/removes in the 'Closed' event body. </summary>
            private readonly object ClosedEventLockObject = new object();

            private EventHandler ClosedEvent;
            public event EventHandler Closed
            {
                add
                {
                    lock (ClosedEventLockObject)
                    {
                        ClosedEvent += value;
                    }
                }
                remove
                {
                    lock (ClosedEventLockObject)
                    {
                        ClosedEvent -= value;
                    }
                }
            }

            #endregion Closed

            #endregion Events

            #region Factory methods

            /// <summary>
            /// The subscription is created on this channel's IModel while DisposeLock is held, so
            /// the channel cannot be disposed part way through setup.
            /// </summary>
            public Subscription SubscribeTo(string exchange, string routingKey, bool useSharedQueue = true, bool recoverWhenQueueDeleted = true)
            {
                lock (DisposeLock)
                {
                    ThrowIfDisposed();
                    return Subscription.Create(this, _underlyingChannel, exchange, routingKey, useSharedQueue, recoverWhenQueueDeleted);
                }
            }

            #endregion Factory methods

            #region Static Methods

            /// <summary>
            /// Converts each optional limit to a ushort, accepting only 1 to 65535. For example,
            /// 100 becomes 100, 0 throws, 70000 throws, and null means no BasicQos call is made for
            /// that limit.
            /// </summary>
            internal static Channel Create(Connection connection, int? perSubscriptionPrefetchLimit, int? combinedPrefetchLimit)
            {
                ushort? localPerSubscriptionPrefetchLimit = null;
                if (perSubscriptionPrefetchLimit != null)
                {
                    if (perSubscriptionPrefetchLimit <= 0 || perSubscriptionPrefetchLimit > UInt16.MaxValue)
                    {
                        throw new ArgumentOutOfRangeException(nameof(perSubscriptionPrefetchLimit), perSubscriptionPrefetchLimit,
                            $"'{nameof(perSubscriptionPrefetchLimit)}' must be null, or be a value in the range [0, 0xFFFF].");
                    }
                    localPerSubscriptionPrefetchLimit = (ushort)perSubscriptionPrefetchLimit;
                }

                ushort? localCombinedPrefetchLimit = null;
                if (combinedPrefetchLimit != null)
                {
                    if (combinedPrefetchLimit <= 0 || combinedPrefetchLimit > UInt16.MaxValue)
                    {
                        throw new ArgumentOutOfRangeException(nameof(combinedPrefetchLimit), combinedPrefetchLimit,
                            $"'{nameof(combinedPrefetchLimit)}' must be null, or be a value in the range [0, 0xFFFF].");
                    }
                    localCombinedPrefetchLimit = (ushort)combinedPrefetchLimit;
                }

                return new Channel(connection, localPerSubscriptionPrefetchLimit, localCombinedPrefetchLimit);
            }

            /// <summary>
            /// A model that is not an AutorecoveringModel is only logged and reported, and test
            /// runs skip that check. A closed model throws, which aborts the Channel constructor.
            /// </summary>
            private static void AssertChannelIsAsExpected(IModel channel)
            {
                if ((!(channel is AutorecoveringModel)) && (!Utils.IsTestFramework()))
                {
                    var message = "AMQP model is not an AutorecoveringModel. This will cause issues when we encounter network failure.";
                    Logger.Error(message);
                    Track.Instance.CaptureMessage(message, MonitoringMsgLevel.Error, null, null);
                }

                if (channel.IsClosed)
                {
                    Track.Instance.CaptureMessage("AMQP model is unexpectedly closed. Aborting.", MonitoringMsgLevel.Error, null, null);
                    throw new AmqpConnectionException("AMQP model is unexpectedly closed.");
                }
            }

            #endregion Static Methods

            #region Constructor

            /// <summary>
            /// Holds the connection's DisposeLock while checking disposal, registering the teardown
            /// callback, creating the model and applying QoS. It takes its own DisposeLock only
            /// after releasing that one.
            /// </summary>
            private Channel(Connection connection, ushort? perSubscriptionPrefetchLimit, ushort? combinedPrefetchLimit)
            {
                lock (connection.DisposeLock)
                {
                    connection.ThrowIfDisposed();
                    _connection = connection;
                    _connection.addOnClosing(OnConnectionClosing);

                    _underlyingChannel = InitChannel();

                    if (perSubscriptionPrefetchLimit != null)
                    {
                        // A prefetch size of 0 means no byte limit. With global set to false,
                        // RabbitMQ applies the count to each consumer on the channel; the call
                        // below sets global to true, which limits the channel as a whole.
                        _underlyingChannel.BasicQos(0, (ushort)perSubscriptionPrefetchLimit, false);
                    }
                    if (combinedPrefetchLimit != null)
                    {
                        _underlyingChannel.BasicQos(0, (ushort)combinedPrefetchLimit, true);
                    }
                }
                // The connection lock has been released at this point, so connection disposal may
                // already have disposed this channel through OnConnectionClosing. In that case the
                // model handlers are not attached.
                lock (DisposeLock)
                {
                    if (!Disposed)
                    {
                        _underlyingChannel.BasicReturn += ModelOnOnBasicReturn;
                        _underlyingChannel.CallbackException += ModelOnCallbackException;
                    }
                }
            }

            #endregion Constructor

            #region Disposal / Destruction

            /// <summary>
            /// Unregisters from the connection first so the callback is not run again, raises
            /// Closing with the recorded reason, then unhooks and disposes the model and raises
            /// Closed.
            /// </summary>
            protected override void PerformDispose(bool disposing)
            {
                if (disposing)
                {
                    if(_connection != null) _connection.removeOnClosing(OnConnectionClosing);
                    raiseClosingEvent(_closeEventFromConnectionClosing);

                    if (_underlyingChannel != null)
                    {
                        _underlyingChannel.BasicReturn -= ModelOnOnBasicReturn;
                        _underlyingChannel.CallbackException -= ModelOnCallbackException;
                        _underlyingChannel.Dispose();
                    }

                    raiseClosedEvent();
                }
            }

            /// <summary>
            /// Called from Connection.raiseBaseDisposing. It records the reason before base.Dispose
            /// runs PerformDispose, which reads it.
            /// </summary>
            private void OnConnectionClosing()
            {
                _closeEventFromConnectionClosing = true;
                base.Dispose();
            }

            #endregion Disposal / Destruction

            #region Overridable methods

            private void raiseClosingEvent(bool closeEventFromConnectionClosing)
            {
                var handler = ClosingEvent;
                if (handler == null)
                {
                    return;
                }
                // The flag maps to a reason: true gives ConnectionDisposed and false gives
                // ChannelDisposed.
                handler.SafeInvoke(this, new ClosingEventArgs(this, closeEventFromConnectionClosing ? ClosingEventArgs.CloseReason.ConnectionDisposed : ClosingEventArgs.CloseReason.ChannelDisposed), e => Track.Instance.CaptureException(e));
            }

            private void raiseClosedEvent()
            {
                var handler = ClosedEvent;
                if (handler == null)
                {
                    return;
                }
                handler.SafeInvoke(this, e => Track.Instance.CaptureException(e));
            }

            #endregion Overridable methods

            #region Event Handlers

            private void ModelOnCallbackException(object sender, CallbackExceptionEventArgs callbackExceptionEventArgs)
            {
                // AssertNotNull makes a callback event with no exception fail here, instead of
                // passing null to Track.
                Track.Instance.CaptureException(callbackExceptionEventArgs.Exception.AssertNotNull(), new Dictionary<string, object>()
                {
                    {"Detail", callbackExceptionEventArgs.Detail}
                });
            }

            private void ModelOnOnBasicReturn(object sender, BasicReturnEventArgs basicReturnEventArgs)
            {
                // Converts the returned delivery into a message so that its reason, reason code
                // and description can be logged and sent to Track.
                var message = basicReturnEventArgs.ToMessage();
                Logger.Error("A message was unroutable and returned to us by the broker." +
                    $"\nReason given: {message.Reason}" +
                    $"\n\nMessage contents: {message.MessageDescription()}");
                Track.Instance.CaptureMessage("A message was unroutable and returned to us by the broker.", 
                    MonitoringMsgLevel.Error, 
                    new Dictionary<string, object>
                        {
                            {"reason", message.Reason},
                            {"reasonCode", message.ReasonCode},
                            {"message", message.MessageDescription()}
                        });
            }

            #endregion Event Handlers

            /// <summary>
            /// Depends on _connection already being set, which the constructor does before calling
            /// this.
            /// </summary>
            private IModel InitChannel()
            {
                var channel = _connection._underlyingConnection.CreateModel();
                AssertChannelIsAsExpected(channel);
                return channel;
            }
        }
    }
}
