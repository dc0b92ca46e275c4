using System.Collections.ObjectModel;
using System.Net;

namespace Lornetec.CompareMessaging.FileAccessUtils.Exceptions
{
	/// <summary>
	/// Derives from the shared download failure type, so a single handler covers URL, S3 and
	/// size-limit failures alike.
	/// </summary>
	public class FailedToDownloadFileFromUrlException : FailedToDownloadFileException
	{
		private readonly string _url;
		private readonly ReadOnlyCollection<WebException> _webExceptions;

		public string URL
		{
			get { return _url; }
		}

		/// <summary>
		/// Exposes a read-only view, so handlers can inspect the collected web errors but cannot
		/// change them.
		/// </summary>
		public ReadOnlyCollection<WebException> WebExceptions
		{
			get { return _webExceptions; }
		}
	}
}
