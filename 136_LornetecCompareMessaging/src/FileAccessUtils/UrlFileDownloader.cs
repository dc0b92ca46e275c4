using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareMessaging.FileAccessUtils.Exceptions;
using Lornetec.Monitoring;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.CompareMessaging.FileAccessUtils
{
	public class UrlFileDownloader : IUrlFileDownloader
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(UrlFileDownloader));

		/// <summary>
		/// Retries up to four times, each attempt capped at one minute. Failures map to
		/// FailedToDownloadFileFromUrlException, size overruns to FileSizeLimitExceededException,
		/// and caller cancellation propagates unchanged.
		/// </summary>
		public async Task<byte[]> TryDownloadFromURL(string url, Uri uri, long? fileSizeLimit, CancellationToken? cancellationToken)
		{
			// Captured by the progress callback so the size exception can report the advertised
			// length, or null if the server never sent one.
			long? actualFileSize = null;

			const int DOWNLOAD_ATTEMPTS = 4;

			try
			{
				var webExceptions = new List<WebException>();

				for (var i = 0; i < DOWNLOAD_ATTEMPTS; i++)
				{
					cancellationToken?.ThrowIfCancellationRequested();

					try
					{
						using (var webClient = new UrlFileDownloadWebClient())
						{
							if (fileSizeLimit != null)
							{
								// Callback should be managed as fast as possible so as not to delay download progress.
								webClient.DownloadProgressChanged += (sender, args) =>
								{
									// TotalBytesToReceive is -1 when the length is unknown, so
									// only positive values are recorded.
									if (args.AssertNotNull().TotalBytesToReceive > 0)
									{
										actualFileSize = args.TotalBytesToReceive;
									}

									// If the download has many more bytes than we are expecting then we can cancel it.
									if (args.BytesReceived > fileSizeLimit ||
									    (args.TotalBytesToReceive > 0 && args.TotalBytesToReceive > fileSizeLimit))
									{
										// Cancelling surfaces as TaskCanceledException, which the
										// outer handler turns into a size-limit error.
										sender.AssertIsType<UrlFileDownloadWebClient>().CancelAsync();
									}
								};
							}

							// DownloadDataTaskAsync prevents us needing to implement a 'Completed' Event Handler.
							var downloadTask = webClient.DownloadDataTaskAsync(url).AssertNotNull();
							// Caller cancellation also cancels the client, so the same
							// TaskCanceledException path is checked against the token first.
							using (var awaitCancelRegistration = cancellationToken?.Register(() =>
							{
								try
								{
									webClient.CancelAsync();
								}
								catch (Exception ex)
								{
									_log.Debug("Unable to cancel downloading - an unknown error occurred.", ex);
								}
							}))
							{
								// Using await to wake up at timeout and cancel download
								if (await Task.WhenAny(downloadTask, Task.Delay(TimeSpan.FromMinutes(1))) == downloadTask)
								{
									return await downloadTask.AssertResultNotNull();
								}
							}

							// Reached only on the one-minute timeout; the task is awaited again so
							// the cancelled request finishes before the client is disposed.
							webClient.CancelAsync();

							try
							{
								// await the task to update its status and ensure everything has completed
								return await downloadTask.AssertResultNotNull();
							}
							catch (WebException webEx)
							{
								// Re-throw as TimeoutException so we capture that in the logs below
								throw new TimeoutException("Timeout occurred awaiting request.", webEx);
							}
						}
					}
					catch (WebException ex)
					{
						webExceptions.Add(ex);

						// Only the last attempt throws; the aggregate carries every attempt's
						// WebException.
						if (i >= DOWNLOAD_ATTEMPTS - 1)
						{
							_log.Info($"Failed to download file from URL '{url}' (parsed URI = {uri}). No attempts remaining, so throwing an aggregate exception.", ex);
							throw new AggregateException("Failed to download file from URL.", webExceptions);
						}

						_log.Debug($"Failed to download file from URL '{url}' (parsed URI = {uri}). {DOWNLOAD_ATTEMPTS - i - 1} attempts remaining.", ex);

						// TrustFailure / SecureChannelFailure on reuse of a pooled TLS connection typically means
						// the cached ClientCredential has expired or been revoked. Flush the cache so the next
						// attempt negotiates fresh creds.
						if (IsTlsCredentialCacheStale(ex))
						{
							if (SChannel.TrySetForceNewHandshake())
							{
								_log.Info($"Download from '{url}' failed with {ex.Status}; flushed TLS client credential cache before retrying.");
							}
						}

						// Linear backoff: 1s, 2s, then 3s between the four attempts.
						await Task.Delay(TimeSpan.FromSeconds(i + 1));
					}
				}

				// This isn't possible to get to given we only retry DOWNLOAD_ATTEMPTS times. However, the compiler will complain
				throw new InvalidOperationException("We should never reach here.");
			}
			catch (TimeoutException ex)
			{
				_log.Debug($"Unable to download from given URL '{url}' - the operation timed out.", ex);

				// convert exception for capturing expected error
				var timeoutEx = new WebException(
					"The operation timed out, as the download took more than 1 minute.",
					ex);
				// A timeout is not retried; it ends the whole download at once.
				throw new FailedToDownloadFileFromUrlException(
					url,
					new[] { timeoutEx });
			}
			catch (TaskCanceledException ex)
			{
				// download will be cancelled if the file size is too large.
				cancellationToken?.ThrowIfCancellationRequested();

				// Assumes a TaskCanceledException without caller cancellation only comes from the
				// size check, which is registered only when a limit is set.
				_log.Debug($"File for given URL '{url}' exceeds file size limit '{fileSizeLimit.AssertHasValue()}'.", ex);

				throw new FileSizeLimitExceededException(
					fileSizeLimit.AssertHasValue(),
					actualFileSize,
					null);
			}
			catch (OperationCanceledException)
			{
				// Let OperationCanceledException propagate as-is so higher-level code
				// can distinguish deliberate cancellations from genuine download failures.
				throw;
			}
			catch (AggregateException exceptions)
			{
				// Every inner exception is expected to be a WebException, since only those are
				// collected for the aggregate.
				throw new FailedToDownloadFileFromUrlException(
					url,
					exceptions.Flatten().InnerExceptions.AssertNotNull().Cast<WebException>());
			}
			catch (Exception e)
			{
				_log.Error($"Unknown error occurred when downloading file '{url}'.");
				Track.Instance.CaptureException(e);
				// Unexpected errors are reported to monitoring and rethrown with an empty
				// WebException list.
				throw new FailedToDownloadFileFromUrlException(url, new WebException[] { });
			}
		}

		/// <summary>
		/// Both statuses are treated as a stale cached TLS credential worth flushing before the
		/// retry.
		/// </summary>
		private static bool IsTlsCredentialCacheStale(WebException ex)
		{
			return ex.Status == WebExceptionStatus.TrustFailure ||
			       ex.Status == WebExceptionStatus.SecureChannelFailure;
		}
	}
}
