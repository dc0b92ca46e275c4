/*
 * Download failure raised when a file is larger than the allowed limit. It keeps that limit and,
 * if given, the actual size.
 */
using System;

namespace Lornetec.CompareMessaging.FileAccessUtils.Exceptions
{
	public class FileSizeLimitExceededException : FailedToDownloadFileException
	{
		private readonly long _fileSizeLimit;
		/// <summary>
		/// Null when the thrower did not supply the real size.
		/// </summary>
		private readonly long? _fileSize;

		public long FileSizeLimit
		{
			get { return _fileSizeLimit; }
		}

		public long? FileSize
		{
			get { return _fileSize; }
		}

		public FileSizeLimitExceededException(
			long fileSizeLimit,
			long? fileSize,
			Exception innerException = null)
			: base("The file size exceeded the given size limit.", innerException)
		{
			_fileSizeLimit = fileSizeLimit;
			_fileSize = fileSize;
		}
	}
}
