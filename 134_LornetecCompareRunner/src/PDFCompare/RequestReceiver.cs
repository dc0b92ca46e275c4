/*
 * Reads JSON requests from a client pipe on a background task, turns each type label into a
 * request object, and passes them through a one-slot blocking queue to the calling thread. That
 * thread runs them one at a time in a per-request container scope and sends each response back on
 * the same pipe. Cancellation requests never enter the queue: the reader cancels whichever token
 * source the consumer has marked as current, and that field is shared under a lock. When the
 * reader stops it completes the queue, which ends the consumer loop once the queue is drained; a
 * failed send also ends it.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.DesktopCommunicationUtils.Pipes;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.CompareRunner.PDFCompare
{
    /// <summary>
    /// Raised when a request's type label matches none of the registered request types; it carries
    /// only a message.
    /// </summary>
    [Serializable]
    public class UnknownRequestException : Exception
    {
        public UnknownRequestException(string msg) : base(msg) { }
        /// <summary>
        /// Serialization constructor that goes with the Serializable attribute.
        /// </summary>
        protected UnknownRequestException(
            System.Runtime.Serialization.SerializationInfo serializationInfo,
            System.Runtime.Serialization.StreamingContext streamingContext)
            : base(serializationInfo, streamingContext) { }
    }

    public class RequestReceiver
    {
        private readonly IocContainer _container;
        private static readonly ILog Log = LogManager.GetLogger(typeof(RequestReceiver));

        /// <summary>
        /// Counts requests handled by this instance, incremented once per request and only read for
        /// logging; nothing shown resets it.
        /// </summary>
        private int _requestsSinceReplicate = 0;

        /// <summary>
        /// The current load of the Worker (work currently being processed) is at most 1, but
        /// it's nice to be able to push the next item straight away, so we'll use a bounded
        /// queue with a max count of 1.
        /// </summary>
        private sealed record class QueueItem(RequestBase Request, CancellationTokenSource Cts, UnknownRequestException? ReadError = null);

        /// <summary>
        /// The container is the parent from which every request gets its own child scope.
        /// </summary>
        public RequestReceiver(IocContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Blocks the calling thread until the reader stops and the queue drains, a response cannot
        /// be sent, or a fatal error occurs. It returns normally in each of these cases, except an
        /// access violation, which exits the process with code 1.
        /// </summary>
        public void ReceiveAndHandleLoop(string requestPipeIdentifier)
        {
            using var pipe = new ClientPipe(requestPipeIdentifier);

            // With capacity 1, the reader's Add blocks while one item is already waiting, so at
            // most one request is running and one is queued.
            using var queue = new BlockingCollection<QueueItem>(boundedCapacity: 1);

            // The token source a cancellation request will cancel, or null when idle; it is
            // written from both threads, always under activeLock.
            CancellationTokenSource? latestCts = null;
            object activeLock = new();

            var readerTask = Task.Run(() =>
                ReadClientPipe(pipe, queue,
                    cts =>
                    {
                        // A newly read request's source is kept only while nothing is running, so a
                        // cancellation targets the running request rather than one waiting in the
                        // queue.
                        lock (activeLock)
                        {
                            // Example: while request A runs and B is read, this stays A's source;
                            // B's source only becomes current when the consumer takes B.
                            latestCts ??= cts;
                        }
                    },
                    () =>
                    {
                        lock (activeLock)
                        {
                            try
                            {
                                // The consumer's using block may already have disposed this
                                // source, which is why the exception below is caught.
                                latestCts?.Cancel();
                            }
                            catch (ObjectDisposedException)
                            {
                                // No harm done; nothing to do here
                            }
                        }
                    }
                )
            );

            try
            {
                foreach (var item in queue.GetConsumingEnumerable())
                {
                    // Each item's source is disposed once its request finishes, so a late cancel
                    // can meet a disposed source.
                    using (item.Cts)
                    {
                        lock (activeLock)
                        {
                            // Set before handling, so a cancel that arrives now targets this item,
                            // replacing any source the reader adopted while idle.
                            latestCts = item.Cts;
                        }

                        try
                        {
                            // Items built from an unreadable type label carry the error instead of
                            // a request; throwing it sends them down the same exception-response
                            // path.
                            if (item.ReadError != null)
                            {
                                throw item.ReadError;
                            }

                            // HandleRequest turns only unknown-type errors into a response itself;
                            // any other failure from the handler reaches the catch below.
                            ResponseBase response = HandleRequest(item.Request, item.Cts.Token);

                            Log.Info(
                                $"({response.RequestContextId}) Processing finished, about to send response of type: {response.GetType().FullName}");
                            pipe.Send(response);
                            Log.Info("response sent!");
                        }
                        catch (Exception ex)
                        {
                            // A failure from handling is answered with an exception response and the
                            // loop moves on; only a failure to send that response ends the loop.
                            Log.Error("Failed to handle request or send response.", ex);
                            try
                            {
                                // The reply uses the fixed "unknownId" and the null comparison id;
                                // the failed item's context is not consulted.
                                pipe.Send(new ExceptionResponse("unknownId", (ContextId)ComparisonId.Null)
                                {
                                    Exception = ExceptionDto.FromException(ex),
                                    FriendlyErrorMessage = "RequestReceiver failed to handle the request",
                                });
                            }
                            catch (Exception sendEx)
                            {
                                Log.Error("Failed to send response; aborting receive loop.", sendEx);
                                // Leaves the foreach and returns through the finally block, while
                                // the reader may still be running.
                                break;
                            }
                        }

                        // Reached after both success and a handled failure, so a request read
                        // while idle becomes the cancel target through the reader's callback.
                        lock (activeLock)
                        {
                            latestCts = null;
                        }
                    }
                }

                return;
            }
            catch (AccessViolationException ex)
            {
                Log.Error("AccessViolationException caught, we will exit immediately.", ex);
                Environment.Exit(1);
                return;
            }
            catch (Exception ex)
            {
                Log.Error("The RequestReceiver hit a fatal error.", ex);
                return;
            }
            finally
            {
                try
                {
                    // Gives the reader up to two seconds to finish before the using declarations
                    // dispose the queue and pipe at method exit; a timeout and any reader
                    // exception are both ignored.
                    readerTask.Wait(TimeSpan.FromSeconds(2));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Resolves a fresh RequestHandler from a child scope built for this request and returns
        /// its response. Resolution time and handling time are logged separately, and the scope is
        /// disposed whether the handler returns or throws.
        /// </summary>
        private ResponseBase HandleRequest(RequestBase request, CancellationToken cancellationToken)
        {
            try
            {
                RequestLogging.LogIncomingRequest(Log, request);

                // Interlocked keeps the count exact even if several threads call this; for
                // example, the third request logs "request #3".
                var reuseCount = Interlocked.Increment(ref _requestsSinceReplicate);
                Log.Info(
                    $"({request.ContextId}) Worker reuse count: this is request #{reuseCount} on PID {Environment.ProcessId}");

                var iocStarted = System.Diagnostics.Stopwatch.StartNew();
                using (var scope = RequestScope.Start(_container, request))
                {
                    var requestHandler = scope.Get<RequestHandler>();
                    // The ioc timing covers both scope creation and handler resolution.
                    iocStarted.Stop();

                    var handleStarted = System.Diagnostics.Stopwatch.StartNew();
                    try
                    {
                        return requestHandler.Handle(request, cancellationToken);
                    }
                    finally
                    {
                        handleStarted.Stop();
                        Log.Info(
                            $"({request.ContextId}) Request #{reuseCount} timings: ioc={iocStarted.ElapsedMilliseconds}ms handle={handleStarted.ElapsedMilliseconds}ms type={request.GetType().Name}");
                    }
                }
            }
            catch (UnknownRequestException ex)
            {
                // Only unknown-type errors raised inside the scope or the handler become a
                // response here; all other exceptions propagate to the caller.
                Log.Error("RequestReceiver received an unknown request type");

                return new ExceptionResponse("unknownId", (ContextId)ComparisonId.Null)
                {
                    Exception = ExceptionDto.FromException(ex),
                    FriendlyErrorMessage = "RequestReceiver received an unknown request type",
                };
            }
        }

        /// <summary>
        /// Receive blocks until a whole message arrives; an EndOfStreamException from it is treated
        /// by the reader as the parent closing the pipe.
        /// </summary>
        private static RequestBase ReadRequest(ClientPipe pipe) =>
            GetRequestFromJObject(pipe.Receive<JObject>());

        /// <summary>
        /// Runs on a background task until the pipe ends, a read fails, or an unknown-label error
        /// is queued and reading resumes; every exit completes the queue.
        /// </summary>
        private static void ReadClientPipe(
            ClientPipe pipe,
            BlockingCollection<QueueItem> queue,
            Action<CancellationTokenSource> addCts,
            Action handleCancel)
        {
            try
            {
                while (true)
                {
                    RequestBase request;

                    try
                    {
                        request = ReadRequest(pipe);
                    }
                    catch (EndOfStreamException)
                    {
                        // Normal shutdown: parent closed the request pipe.
                        Log.Info("Request pipe closed by parent; reader exiting.");
                        return;
                    }
                    catch (UnknownRequestException ex)
                    {
                        // The consumer answers an unknown type label with an exception response,
                        // so the reader keeps going.
                        Log.Error("Reader received an unknown request type.", ex);
                        // The null request is never read, because the consumer throws the attached
                        // error first. The new source keeps the consumer's using block valid, and
                        // since addCts is skipped it never becomes the cancel target.
                        queue.Add(new QueueItem(null!, new CancellationTokenSource(), ex));
                        continue;
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Reader failed reading a message; aborting.", ex);
                        // Any other read failure stops the reader; the finally block still
                        // completes the queue so the consumer can finish.
                        return;
                    }

                    // Cancellation requests act at once and are never queued, so they do not wait
                    // behind the running request.
                    if (request is CancellationRequest _)
                    {
                        Log.Info("Received cancellation request on request pipe.");
                        handleCancel();
                        continue;
                    }

                    var cts = new CancellationTokenSource();
                    // Registered before Add, so a cancel that arrives between the two still
                    // reaches this source when nothing is running.
                    addCts(cts);

                    queue.Add(new QueueItem(request, cts));
                }
            }
            finally
            {
                // CompleteAdding lets GetConsumingEnumerable end after the last queued item,
                // whichever way the reader exits.
                queue.CompleteAdding();
            }
        }

        /// <summary>
        /// Finds the type by comparing the label with each listed type's simple name, and the first
        /// match wins. For example, the label "OcrRequest" gives FromJObject(jo,
        /// typeof(OcrRequest)). A type missing from this list is reported as unknown, even if it
        /// derives from RequestBase.
        /// </summary>
        private static RequestBase GetRequestFromJObject(JObject jo)
        {
            var requestTypes = new[]
            {
                typeof(CancellationRequest),
                typeof(PdfValidationAndMetadataRequest),
                typeof(ConversionRequest),
                typeof(PdfConversionRequest),
                typeof(ValidatedDocumentRequest),
                typeof(PdfCompareRequest),
                typeof(ExportComparisonSingleDocumentRequest),
                typeof(ExportComparisonSideBySideRequest),
                typeof(HighlightPdfRequest),
                typeof(OcrRequest),
                typeof(MergeDocumentsRequest),
                typeof(DocxCompareRequest),
                typeof(DocxTextOnlyCompareRequest),
                typeof(CompareEmailsRequest),
                typeof(DocxRedlineRequest),
                typeof(DocxRedlineBaseRequest),
                typeof(DocxRedlineFromBaseRequest),
                typeof(DocxRedlineToPdfRequest),
                typeof(DocxRedlineChangeListRequest),
                typeof(RedlineSideBySideRequest),
                typeof(DocxRedlineChangedPagesRequest),
                typeof(DocxComparisonSummaryStatsRequest),
                typeof(DocxComparisonSummaryPageRequest),
                typeof(DocumentMetadataRequest),
                typeof(FilterPdfPagesRequest),
                typeof(WordSettingsOverrideCheckRequest),
                typeof(ObfuscateDocxRequest),
                typeof(DocxContentCheckRequest),
                typeof(LaunchOfficeCompareRequest),
                typeof(ExcelRedlineRequest),
                typeof(PowerPointRedlineRequest),
                typeof(AnnotateMetadataRequest),
                typeof(RedlineDeparturesTableRequest),
                typeof(OneToManyCombinedDeparturesTableRequest),
                typeof(TimelineCombinedDeparturesTableRequest),
                typeof(PptxViewerPdfRequest),
                typeof(PdfStructureCompatibilityRequest),
                typeof(StripPdfStructureTagsRequest)
            };

            var label = RequestBase.LabelFromJObject(jo);
            foreach (var type in requestTypes)
            {
                if (label == type.Name)
                {
                    return RequestBase.FromJObject(jo, type);
                }
            }

            throw new UnknownRequestException(
                "Invalid JObject - we do not support this type label. Register your request type in RequestReceiver");
        }
    }
}
