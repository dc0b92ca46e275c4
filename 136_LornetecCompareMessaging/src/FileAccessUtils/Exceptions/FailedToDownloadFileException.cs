/*
 * Base type for file download failures. The S3, URL, size-limit and invalid-URL exceptions derive
 * from it, so catching this type also catches each of them.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.CompareMessaging.FileAccessUtils.Exceptions
{
	[Serializable]
	public class FailedToDownloadFileException : Exception
	{
		public FailedToDownloadFileException()
		{
		}

		/// <summary>
		/// Lets the serializable exception be rebuilt from serialized data.
		/// </summary>
		protected FailedToDownloadFileException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public FailedToDownloadFileException(string message)
			: base(message)
		{
		}

		public FailedToDownloadFileException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
