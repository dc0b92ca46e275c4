/*
 * Contract for fetching a file's bytes from a URL, with an optional size limit and cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.CompareMessaging.FileAccessUtils
{
	public interface IUrlFileDownloader
	{
		Task<byte[]> TryDownloadFromURL(
			string url,
			Uri uri,
			long? fileSizeLimit,
			CancellationToken? cancellationToken);
	}
}
