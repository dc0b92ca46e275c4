using System.Net;

namespace Lornetec.CompareMessaging.FileAccessUtils
{
	/// <summary>
	/// The web client used for downloading comparison files from URLs: one instance per download
	/// attempt, disposed after it, so a cancelled or timed-out request never leaks into a retry.
	/// </summary>
#pragma warning disable SYSLIB0014 // WebClient: the downloader relies on its progress events and CancelAsync
	public class UrlFileDownloadWebClient : WebClient
#pragma warning restore SYSLIB0014
	{
	}
}
