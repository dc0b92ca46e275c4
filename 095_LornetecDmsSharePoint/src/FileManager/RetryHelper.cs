/*
 * Retries an asynchronous call with exponentially growing waits whenever the exception counts as
 * transient. Transient means server errors, 408 and 429 responses, and HTTP, socket or timeout
 * failures, thrown directly or wrapped one level deep.
 */
using System;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Graph.Models.ODataErrors;
using log4net;

namespace Lornetec.Dms.SharePoint.FileManager;

public static class RetryHelper
{
	#region Static Data
	private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType);
	#endregion

	/// <summary>
	/// Executes an async operation with exponential backoff retry on transient failures.
	/// </summary>
	public static async Task<T> ExecuteWithRetryAsync<T>(
			Func<Task<T>> operation,
			int    maxAttempts  = 3,
			int    initialDelay = 1000)
	{
		for(var attempt = 1; attempt <= maxAttempts; attempt++)
		{
			try
			{
				return await operation().ConfigureAwait(false);
			}
			catch(Exception ex) when(IsTransient(ex) && attempt < maxAttempts)
			{
				// The wait doubles each time. With the defaults it is 1000 ms after the first
				// failure and 2000 ms after the second; the third failure propagates because the
				// filter rejects the final attempt.
				var delay = initialDelay * (int)Math.Pow(2, attempt - 1);
				await Task.Delay(delay).ConfigureAwait(false);
			}
		}

		// Reached only when maxAttempts is below one, since otherwise every pass of the loop
		// returns, throws or retries.
		throw new ArgumentOutOfRangeException(nameof(maxAttempts));
	}

	internal static bool IsTransient(Exception ex)
	{
		// Cancellation is never retried.
		if(ex is OperationCanceledException)
		{
			return false;
		}

		if(ex is ODataError odata)
		{
			return odata.ResponseStatusCode is >= 500 and <= 599 or 408 or 429;
		}

		if(ex is Microsoft.Graph.ServiceException se)
		{
			return se.ResponseStatusCode is >= 500 and <= 599 or 408 or 429;
		}

		if(ex is HttpRequestException or SocketException or TimeoutException)
		{
			return true;
		}

		var inner = ex.InnerException;
		// Only the immediate inner exception is checked, not deeper ones.
		return inner is HttpRequestException or SocketException or TimeoutException;
	}
}
