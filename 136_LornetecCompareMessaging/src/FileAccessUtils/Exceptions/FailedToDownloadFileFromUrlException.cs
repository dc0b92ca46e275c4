using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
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

		/// <summary>
		/// Keeps a copy of the given web errors, one per failed attempt, in attempt order.
		/// </summary>
		public FailedToDownloadFileFromUrlException(string url, IEnumerable<WebException> webExceptions)
			: base("Failed to download file from URL '" + url + "'.")
		{
			_url = url;
			_webExceptions = webExceptions.ToList().AsReadOnly();
		}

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
