/*
 * Runs one background consume run per controller. StartConsuming parses the configured URI,
 * creates a cancellation source and launches ConsumerTask, which opens a connection through the
 * ConnectionBuilder and hands it to the subclass-supplied Consumer until consumption ends or is
 * cancelled. StopConsuming cancels that source, awaits the task, then clears both fields so a
 * later StartConsuming finds them null again. The source and task are set and cleared as a pair,
 * and each method checks that pairing with Assert.That. Failures are logged and reported to Track
 * instead of being rethrown, so callers of start and stop never see them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.AMQP.Connections;
using Lornetec.AMQP.Consumers;
using Lornetec.AMQP.Internal;
using Lornetec.Monitoring;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Enums;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Diagnostics;
using log4net;

namespace Lornetec.AMQP
{
    /// <summary>
    /// A generic AMQP controller for consuming messages from a queue. Controllers can be built to handle certain
    /// cross-cutting concerns around message handling, from here or elsewhere.
    /// </summary>
    public abstract class AmqpController : LockableDisposableBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AmqpController));
        /// <summary>
        /// Stays non-null from StartConsuming until StopConsuming clears it, even if the consumer
        /// task has already finished by itself.
        /// </summary>
        private CancellationTokenSource? _stoppingCancellationTokenSource;
        private Task? _consumerTask;

        private readonly ConnectionBuilder _connectionBuilder;
        private readonly string _uriString;
        /// <summary>
        /// Filled in by StartConsuming before the task is launched; ConsumerTask reads it with the
        /// null-forgiving operator and relies on that order.
        /// </summary>
        private Uri? _uri;

        protected abstract Consumer Consumer { get; set; }

        protected AmqpController(ConnectionBuilder connectionBuilder, string uriString)
        {
            _connectionBuilder = connectionBuilder;
            _uriString = uriString;
        }

        protected override void PerformDispose(bool disposing)
        {
            // Blocks until the async stop completes; StopConsuming catches its own exceptions, so
            // this wait returns once the run has been torn down.
            StopConsuming().Wait();

            // After a successful stop the field is already null, so this only cancels a source
            // that the stop left behind.
            CloseCancellationTokenSource();
        }

        private void CloseCancellationTokenSource()
        {
            _stoppingCancellationTokenSource?.Cancel();
        }

        public void StartConsuming()
        {
            try
            {
                // Parsed here, not in the constructor, so a malformed URI string becomes a logged
                // start failure.
                _uri = new Uri(_uriString);
                Logger.Info($"Starting AMQPController, URI: [{_uri.SanitizedUri()}]");
                Assert.That(_stoppingCancellationTokenSource == null && _consumerTask == null, $"{nameof(_stoppingCancellationTokenSource)} == null && {nameof(_consumerTask)} == null");
                _stoppingCancellationTokenSource = new CancellationTokenSource();
                // The async method runs on this thread up to its first incomplete await; any
                // exception after that is held in the returned task.
                _consumerTask = ConsumerTask(_stoppingCancellationTokenSource.Token);
            }
            catch (Exception e)
            {
                Logger.Error($"Failed to start AMQPController for URI: [{_uri?.SanitizedUri()}].", e);
                Track.Instance.CaptureException(e);
            }
        }

        public async Task StopConsuming()
        {
            try
            {
                Logger.Info("We start the attempt to stop the AMQPController");
                // If neither field is set, nothing was started, so calling StopConsuming twice or
                // before StartConsuming does nothing.
                if (_stoppingCancellationTokenSource != null || _consumerTask != null)
                {
                    Assert.That(_stoppingCancellationTokenSource != null && _consumerTask != null, $"{nameof(_stoppingCancellationTokenSource)} != null && {nameof(_consumerTask)} != null");
                    _stoppingCancellationTokenSource.Cancel();

                    try
                    {
                        // Cancellation is the expected outcome because ConsumerTask rethrows it;
                        // other exceptions are reported and ignored so the cleanup below still
                        // runs.
                        await _consumerTask!;
                    }
                    catch (OperationCanceledException)
                    {}
                    catch (Exception e)
                    {
                        Track.Instance.CaptureException(e);
                    }
                    // Clearing both fields restores the state that StartConsuming checks for.
                    _consumerTask = null;

                    _stoppingCancellationTokenSource.Dispose();
                    _stoppingCancellationTokenSource = null;
                    Logger.Info($"AMQPController has been stopped.");
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error in StopConsuming", e);
                Track.Instance.CaptureException(e);
            }
        }

        private async Task ConsumerTask(CancellationToken cancellationToken)
        {
            var targetUriSanitized = _uri!.SanitizedUri();
            Logger.Info($@"Starting to consume from URI=""{targetUriSanitized}""...");
            try
            {
                // The using block disposes the connection whether Consume returns or throws.
                using (var connection = _connectionBuilder.FromUri(_uri!))
                {
                    await Consumer.Consume(connection, cancellationToken);
                }

                Logger.Info($@"Consuming from URI=""{targetUriSanitized}"" has finished.");
                // On normal completion the run cancels its own source. The fields stay set until
                // StopConsuming clears them.
                _stoppingCancellationTokenSource.AssertNotNull().Cancel();
            }
            catch (OperationCanceledException)
            {
                Logger.Info($@"Consuming from URI=""{targetUriSanitized}"" has been canceled.");
                // Rethrown so the task ends as cancelled, which StopConsuming expects and
                // discards.
                throw;
            }
            catch (Exception e)
            {
                Logger.Error($@"Unhandled error occurred trying to consume from URI=""{targetUriSanitized}"".", e);
                // Other errors are reported with the sanitized URI and swallowed, so the task
                // completes normally and only StopConsuming resets the state.
                Track.Instance.CaptureException(new AmqpConnectionException("Unhandled error occurred trying to consume.", e), new Dictionary<string, object> { {"URI", targetUriSanitized} });
            }
        }
    }
}
