/*
 * Download failure from S3 that records the requested bucket and key so handlers can name the
 * exact object. The inner exception is optional and defaults to null.
 */
namespace Lornetec.CompareMessaging.FileAccessUtils.Exceptions
{
	public class FailedToDownloadFileFromS3Exception : FailedToDownloadFileException
	{
		private readonly string _s3BucketName;
		private readonly string _s3Key;

		public string S3BucketName
		{
			get { return _s3BucketName; }
		}

		public string S3Key
		{
			get { return _s3Key; }
		}

		public FailedToDownloadFileFromS3Exception(string s3BucketName, string s3Key, string message, System.Exception innerException = null)
			: base(message, innerException)
		{
			_s3BucketName = s3BucketName;
			_s3Key = s3Key;
		}
	}
}
