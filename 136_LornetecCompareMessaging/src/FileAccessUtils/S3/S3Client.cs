/*
 * Wraps the Amazon S3 calls used for comparison files: checking whether any object exists under a
 * prefix, uploading a file with a download-friendly Content-Disposition header, deleting every
 * object under a comparison's prefix, and reading an object fully into memory with an optional
 * size limit. Each operation gets a new IAmazonS3 client from the factory and disposes it when it
 * finishes, so no client is shared between calls. Uploads retry through RetryWithS3, and deletion
 * has its own retry loop. Upload, listing and deletion use the configured diff bucket, while
 * download takes the bucket as an argument.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Amazon.S3;
using Amazon.S3.Model;
using Lornetec.CompareMessaging.FileAccessUtils.Exceptions;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;
using S3Object = Amazon.S3.Model.S3Object;


namespace Lornetec.CompareMessaging.FileAccessUtils.S3
{
    public class S3Client
        : IS3Client
    {
        /// <summary>
        /// Turns an account and comparison identifier pair into the key prefix that
        /// DeleteComparisonFiles removes.
        /// </summary>
        private readonly ResultsKeyResolver _resultsKeyResolver;
        private readonly StorageConfig _storageConfig;
        private readonly AmazonS3ClientFactory _amazonS3ClientCreator;

        private static readonly ILog _log = LogManager.GetLogger(typeof(S3Client));
        



        public S3Client(AmazonS3ClientFactory amazonS3ClientFactory, ResultsKeyResolver resultsKeyResolver,
            StorageConfig storageConfig)
        {
            _resultsKeyResolver = resultsKeyResolver;
            this._storageConfig = storageConfig;
            _amazonS3ClientCreator = amazonS3ClientFactory;
        }

        public async Task<bool> CheckIfAnyFilePresentUnderKey(string key)
        {
            using var amazonS3Client = _amazonS3ClientCreator.Get();
            // The key is sent as a listing prefix, so any object whose key starts with it counts;
            // the first page of results is enough to tell whether there are any.
            var listResponses = await amazonS3Client.ListObjectsAsync(_storageConfig.awsDiffBucketName, key);
            return listResponses.S3Objects.Count > 0;
        }

        public async Task UploadComparisonFile(string key, Stream stream, string downloadFileName = null)
        {
            // The Expires header is set 365 days after the upload time, and the same stream
            // instance is handed to every retry attempt.
            await RetryWithS3(
                async client =>
                {
                    await client.AssertNotNull().PutObjectAsync(new PutObjectRequest
                    {
                        BucketName = _storageConfig.awsDiffBucketName,
                        Key = key,
                        InputStream = stream,
                        Headers =
                        {
                            ContentDisposition = BuildContentDisposition(downloadFileName),
                            ExpiresUtc = DateTime.UtcNow.AddDays(365)
                        }
                    }).AssertNotNull();

                    _log.Info($">> Uploaded file to S3 bucket {_storageConfig.awsDiffBucketName}: \"{key}\".");
                });
        }

        private async Task RetryWithS3(Func<IAmazonS3, Task> action)
        {
            const int retryCount = 4;
            AmazonS3Exception lastException = null;

            // Each attempt uses a client that is disposed at the end of that iteration. A success
            // clears the stored exception and leaves the loop. Only AmazonS3Exception is caught,
            // so other exceptions escape on the first attempt. After four failed attempts, the
            // last S3 exception is thrown.
            for (var count = retryCount; count > 0; --count)
                using (var amazonS3Client = _amazonS3ClientCreator.Get())
                    try
                    {
                        await action(amazonS3Client).AssertNotNull();
                        lastException = null;
                        break;
                    }
                    catch (AmazonS3Exception e)
                    {
                        lastException = e;
                        _log.Debug("Unknown AmazonS3Exception encountered.", e);
                    }

            if (lastException != null)
                throw lastException;
        }

        private static string BuildContentDisposition(string downloadFileName = null)
        {
            if (downloadFileName == null)
                return "attachment";

            // UTF-8 uses one byte per character only for ASCII, so equal byte and character counts
            // mean the name is plain ASCII. For example, "report.pdf" gives attachment;
            // filename="report.pdf".
            if (Encoding.UTF8.GetByteCount(downloadFileName) == downloadFileName.Length &&
                !downloadFileName.Contains('"'))
                return "attachment; filename=\"" + downloadFileName + "\"";

            // Strip non-ASCII characters and quotes.
            var filename = new string(downloadFileName.Where(c => c < 128 && c != '"').ToArray());

            // Only use `filename` if it retains the file extension.
            if (!filename.GetExtension().EqualIgnoringCase(downloadFileName.GetExtension()) ||
                filename.Length < downloadFileName.Length / 2)
                filename = null;

            // UrlEncode writes spaces as '+', which this header form does not read as a space, so
            // they become %20. For example, "résumé.pdf" keeps the ASCII fallback "rsum.pdf",
            // because its extension matches and its length of 8 is not below 10/2 = 5. The result
            // is the fallback filename followed by filename*=UTF-8'' and the percent-encoded UTF-8
            // bytes.
            var encodedName = HttpUtility.UrlEncode(downloadFileName).AssertNotNull().Replace("+", "%20");
            var attrs = new List<string> {"attachment"};

            if (filename != null)
                attrs.Add("filename=\"" + filename + "\"");

            attrs.Add("filename*=UTF-8''" + encodedName);

            return string.Join("; ", attrs);
        }


        public async Task DeleteComparisonFiles(string accountIdentifier, string identifier)
        {
            if (string.IsNullOrWhiteSpace(accountIdentifier))
                throw new ArgumentOutOfRangeException(nameof(accountIdentifier), accountIdentifier,
                    "This method is designed to delete a particular comparison within a particular account, " +
                    "but was given an empty string for the account identifier.");

            if (string.IsNullOrWhiteSpace(identifier))
                throw new ArgumentOutOfRangeException(nameof(identifier), identifier,
                    "This method is designed to delete a particular comparison, but was given " +
                    "an empty string for the identifier.");

            // The trailing slash stops a comparison id such as "ab" from also matching keys that
            // belong to "abc".
            var accountAndComparisonPrefix = _resultsKeyResolver.KeyForComparison(accountIdentifier, identifier) + "/";

            using (var amazonS3Client = _amazonS3ClientCreator.Get())
            {

                    var keys = new List<string>();
                    string marker = null;

                    // Listing is paged. While a response is truncated, its NextMarker becomes the
                    // starting point of the next request, and keys from every page are collected
                    // before any delete is sent.
                    do
                    {
                        var request = new ListObjectsRequest
                        {
                            BucketName = _storageConfig.awsDiffBucketName,
                            Prefix = accountAndComparisonPrefix
                        };

                        if (marker != null)
                            request.Marker = marker;

                        var response = await amazonS3Client.AssertNotNull().ListObjectsAsync(request).AssertResultNotNull();

                        keys.AddRange(response.S3Objects.AssertAllNotNull().Select(s => s.Key));

                        if (response.IsTruncated)
                            marker = response.NextMarker;
                        else
                            break;
                    } while (true);

                    // When nothing matches, the method logs and returns without making a delete
                    // request.
                    if (keys.Count == 0)
                    {
                        _log.Info(">> No objects found to delete for comparison " +
                                  $"\"{accountIdentifier}/{identifier}\".");
                        return;
                    }


                    // All collected keys go in one DeleteObjects request. A DeleteObjectsException
                    // is logged and retried, and the fifth failure is rethrown. Other exceptions
                    // are not caught here.
                    var count = 0;
                    do
                    {
                        ++count;

                        try
                        {
                            await amazonS3Client.DeleteObjectsAsync(new DeleteObjectsRequest
                                {
                                    BucketName = _storageConfig.awsDiffBucketName,
                                    Objects = keys.Select(key => new KeyVersion {Key = key}).ToList()
                                }).AssertNotNull();

                            break;
                        }
                        catch (DeleteObjectsException e)
                        {
                            if (count >= 5)
                                throw;

                            _log.Debug("An error occurred attempting to delete objects. We'll retry.", e);
                        }
                    } while (true);

                    _log.Info(string.Format(
                        ">> Deleted {0} objects for comparison \"{1}/{2}\" with keys [\"{3}\"].",
                        keys.Count, accountIdentifier, identifier,
                        string.Join("\", \"", keys)));
                
            }
        }

        /// <summary>
        /// A null token becomes CancellationToken.None. The size limit is checked against the
        /// Content-Length the response reports, before any of the body is read, so an oversized
        /// object fails without its body being read into memory.
        /// </summary>
        public async Task<byte[]> DownloadFile(string bucketName, string key, long? fileSizeLimit,
            CancellationToken? cancellationToken)
        {
            try
            {
                using var amazonS3Client = _amazonS3ClientCreator.Get();
                var request = new GetObjectRequest {BucketName = bucketName, Key = key};
                var response =
                    await amazonS3Client.GetObjectAsync(request, cancellationToken ?? CancellationToken.None)
                        .AssertResultNotNull();
                   
                    try
                {

                    // The FileSizeLimitExceededException carries an S3-specific inner exception
                    // that names the bucket and key.
                    if (fileSizeLimit.HasValue && response.ContentLength > fileSizeLimit.Value)
                        throw new FileSizeLimitExceededException(fileSizeLimit.Value, response.ContentLength,
                            new S3FileSizeLimitExceededException(bucketName, key, fileSizeLimit.Value));

                    return await response.ResponseStream.AssertNotNull().ReadFullyAsync(cancellationToken);
                }
                finally
                {
                    // Runs whether reading succeeds or the size check throws, so the response and
                    // its stream are released in both cases.
                    response?.Dispose();
                }
            }
            catch (Exception)
            {
                // Every failure is logged here, including size-limit and cancellation errors, and
                // is then rethrown unchanged.
                _log.Error($"Failure occured when trying to download [{bucketName}][{key}] from S3");
                throw;
            }
        }
    }
}
