/*
 * S3 storage operations: downloading a bucket object as bytes with an optional size limit,
 * uploading a comparison file, deleting comparison files, and checking whether any file exists
 * under a key.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.CompareMessaging.FileAccessUtils.S3
{
	public interface IS3Client
	{
		Task<byte[]> DownloadFile(
			string bucketName,
			string key,
			long? fileSizeLimit = null,
			CancellationToken? cancellationToken = null);

		Task UploadComparisonFile(
			string key,
			Stream stream,
			string downloadFileName = null);

		Task DeleteComparisonFiles(
			string accountIdentifier,
			string identifier);

		Task<bool> CheckIfAnyFilePresentUnderKey(
			string key);
	}
}
