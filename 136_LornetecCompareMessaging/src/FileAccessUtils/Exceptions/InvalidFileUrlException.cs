/*
 * Download failure for URL text that could not be parsed. It wraps the UriFormatException and
 * keeps the raw URL.
 */
using System;

namespace Lornetec.CompareMessaging.FileAccessUtils.Exceptions
{
	public class InvalidFileUrlException : FailedToDownloadFileException
	{
		private readonly string _url;

		public string Url
		{
			get { return _url; }
		}

		public InvalidFileUrlException(string url, UriFormatException ex)
			: base("The given URL was invalid.", ex)
		{
			_url = url;
		}
	}
}
