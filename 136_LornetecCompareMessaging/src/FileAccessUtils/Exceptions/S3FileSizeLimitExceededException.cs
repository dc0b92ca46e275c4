using System;

namespace Lornetec.CompareMessaging.FileAccessUtils.Exceptions
{
	/// <summary>
	/// Names the S3 object whose downloaded bytes went over the limit; carried as the inner
	/// exception of <see cref="FileSizeLimitExceededException"/>.
	/// </summary>
	public class S3FileSizeLimitExceededException : Exception
	{
		public string S3BucketName { get; }
		public string S3Key { get; }
		public long FileSizeLimit { get; }

		public S3FileSizeLimitExceededException(string s3BucketName, string s3Key, long fileSizeLimit)
			: base($"The S3 object [{s3BucketName}][{s3Key}] exceeded the size limit of {fileSizeLimit} bytes.")
		{
			S3BucketName = s3BucketName;
			S3Key = s3Key;
			FileSizeLimit = fileSizeLimit;
		}
	}
}
