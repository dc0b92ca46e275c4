/*
 * Saves, loads, deletes and checks comparison files on either S3 or the local disk, and downloads
 * input files from S3, a local root directory or a URL. Save turns a raw object into UTF-8 JSON,
 * or wraps a byte array or file path in a stream, and then hands that stream to one writer that
 * picks a local path or an S3 upload. TryDownload tries sources in a fixed order: S3 location,
 * then local disk, then URL. Size limits are enforced before a local read and after an S3 read,
 * and local paths are confined under a root directory.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareMessaging.FileAccessUtils.Exceptions;
using Lornetec.CompareMessaging.FileAccessUtils.S3;
using Lornetec.CompareMessaging.Messages;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.CompareMessaging.FileAccessUtils
{
    public class FileAccessFacade
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(FileAccessFacade));

        private readonly IS3Client _s3Client;
        private readonly LocalFilesAccess _localFilesAccess;
        /// <summary>
        /// Chooses the backend for DeleteComparisonFiles, Load and FileExists, but not for Save,
        /// which follows the per-call SaveLocally flag.
        /// </summary>
        private readonly StorageConfig _storageConfig;
        private readonly IUrlFileDownloader _urlFileDownloader;
        private readonly LocalPathsResolver _localPathsResolver;

        public FileAccessFacade(StorageConfig storageConfig, IS3Client s3Client, LocalFilesAccess localFilesAccess, IUrlFileDownloader urlFileDownloader, LocalPathsResolver localPathsResolver)
        {
            _storageConfig = storageConfig;
            _urlFileDownloader = urlFileDownloader;
            _localPathsResolver = localPathsResolver;
            _s3Client = s3Client;
            _localFilesAccess = localFilesAccess;
        }

        public async Task DeleteComparisonFiles(ComparisonDeleteParams comparisonDeleteParams)
        {
            // Any storage type other than S3 falls through to local deletion.
            switch (_storageConfig.StorageType)
            {
                case StorageType.S3:
                    await _s3Client.DeleteComparisonFiles(comparisonDeleteParams.AccountIdentifier, comparisonDeleteParams.ComparisonId);
                    break;

                default:
                    _localFilesAccess.Delete(comparisonDeleteParams.AccountIdentifier, comparisonDeleteParams.ComparisonId);
                    break;
            }
        }

        /// <summary>
        /// Sources are checked in order: a non-null SourceDataRaw is used first, then SourceData,
        /// then SourceFilePath. downloadFileName reaches only the S3 upload.
        /// </summary>
        public async Task Save(FileSaveParams saveParams, string downloadFileName = null)
        {
            if (saveParams.SourceDataRaw != null)
            {
                await SaveDataRaw(saveParams, downloadFileName);
                return;
            }

            // The using block disposes the stream, which closes the file handle when the data came
            // from SourceFilePath.
            using (var stream = GetStreamFromSaveParams(saveParams))
            {
                await SaveStream(saveParams, downloadFileName, stream);
            }
        }

        private async Task SaveDataRaw(FileSaveParams saveParams, string downloadFileName)
        {
            // The raw object is written as JSON, using the library's default decimal-places limit,
            // before it is stored.
            var data = saveParams.SourceDataRaw.ToJsonWithDefaultDecimalPlacesLimit();
            var bytes = IoTools.ToUtf8Bytes(data);
            using (var stream = new MemoryStream(bytes))
            {
                await SaveStream(saveParams, downloadFileName, stream);
            }
        }

        private async Task SaveStream(FileSaveParams saveParams, string downloadFileName, Stream stream)
        {
            // The backend comes from the per-call flag, so a save can go to the local disk even
            // when the configured storage is S3.
            if (saveParams.SaveLocally)
            {
                var filePath = _localPathsResolver.KeyToLocalFilePath(saveParams.Key);
                await LocalFilesAccess.Upload(stream, filePath);
            }
            else
            {
                await _s3Client.UploadComparisonFile(saveParams.Key, stream, downloadFileName);
            }
        }

        /// <summary>
        /// FileMode.Open requires SourceFilePath to name an existing file, otherwise the FileStream
        /// constructor throws.
        /// </summary>
        private static Stream GetStreamFromSaveParams(FileSaveParams saveParams) =>
            saveParams.SourceData != null
                ? new MemoryStream(saveParams.SourceData)
                : new FileStream(saveParams.SourceFilePath, FileMode.Open);

        /// <summary>
        /// A file with an S3 location is never read from disk or URL, even if those are also set.
        /// Only the S3 and URL paths receive the cancellation token.
        /// </summary>
        public async Task<byte[]> TryDownload(ComparisonFile file, string localRootDirectory,
            long? fileSizeLimit = null, CancellationToken? cancellationToken = null)
        {
            if (file.HasS3Location)
            {
                var s3Location = file.S3Location.AssertNotNull();
                return await DownloadFromS3(s3Location, fileSizeLimit, cancellationToken);
            }

            if (file.HasLocalDiskLocation)
            {
                return await DownloadFromDisk(file, localRootDirectory, fileSizeLimit);
            }

            // This is the fallback when neither location flag is set, so the URL must be non-null
            // or the assertion fails.
            return await DownloadFromUrl(file, fileSizeLimit, cancellationToken);
        }

        public async Task<byte[]> Load(string fileKey, CancellationToken cancellationToken)
        {
            byte[] bytes;
            if (_storageConfig.IsLocalStorageMode)
            {
                var filePath = _localPathsResolver.KeyToLocalFilePath(fileKey);
                bytes = await LocalFilesAccess.Download(filePath);
            }
            else
            {
                // The bucket always comes from configuration, and no size limit is applied here,
                // unlike TryDownload.
                bytes = await _s3Client.DownloadFile(_storageConfig.awsDiffBucketName, fileKey,
                    cancellationToken: cancellationToken);
            }

            return bytes;
        }

        public bool FileExists(string fileKey)
        {
            // In S3 mode the asynchronous check is waited on synchronously through Result.
            return _storageConfig.IsLocalStorageMode
                ? System.IO.File.Exists(_localPathsResolver.KeyToLocalFilePath(fileKey))
                : _s3Client.CheckIfAnyFilePresentUnderKey(fileKey).Result;
        }
        
        private async Task<byte[]> DownloadFromUrl(ComparisonFile file, long? fileSizeLimit,
            CancellationToken? cancellationToken)
        {
            var url = file.URL.AssertNotNull();

            try
            {
                // A malformed URL makes UriBuilder throw UriFormatException, which the catch block
                // logs and rethrows as InvalidFileUrlException. The downloader receives both the
                // raw string and the parsed Uri.
                var uri = new UriBuilder(url).Uri;
                return await _urlFileDownloader.TryDownloadFromURL(url, uri, fileSizeLimit, cancellationToken);
            }
            catch (UriFormatException e)
            {
                Logger.Debug($"Given URL '{url}' cannot be parsed as a uri.", e);
                throw new InvalidFileUrlException(url, e);
            }
        }

        private static async Task<byte[]> DownloadFromDisk(ComparisonFile file, string localRootDirectory,
            long? fileSizeLimit)
        {
            var absolutePath = ResolvePathUnderRoot(localRootDirectory.AssertNotNull(), file.FilePath);
            CheckIfFileExceedsSizeLimit(absolutePath, fileSizeLimit);

            return await LocalFilesAccess.Download(absolutePath);
        }

        /// <summary>
        /// Example: with root "/data" and relativePath "../etc/x", the full path is "/etc/x". That
        /// does not start with "/data/", so the method throws. An absolute relativePath replaces
        /// the root in Path.Combine and is checked the same way.
        /// </summary>
        private static string ResolvePathUnderRoot(string rootDirectory, string relativePath)
        {
            // An empty root means the current working directory.
            var root = Path.GetFullPath(rootDirectory.Length == 0 ? "." : rootDirectory);
            // The trailing separator stops a sibling path such as "/data2/x" from passing the
            // prefix test against "/data".
            var rootWithSeparator = root.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? root
                : root + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(root, relativePath));

            if (!fullPath.StartsWith(rootWithSeparator, StringComparison.Ordinal))
            {
                throw new UnauthorizedAccessException($"File path '{relativePath}' is outside of the local root directory.");
            }

            return fullPath;
        }

        private static void CheckIfFileExceedsSizeLimit(string absolutePath, long? fileSizeLimit)
        {
            var fileInfo = new FileInfo(absolutePath);

            // This is a lifted comparison: when fileSizeLimit is null it evaluates to false, so no
            // limit applies. With a limit of 1000 and a 2000-byte file, the method throws.
            if (fileInfo.Length > fileSizeLimit)
            {
                throw new FileSizeLimitExceededException(fileSizeLimit.AssertHasValue(), fileInfo.Length, null);
            }
        }

        private async Task<byte[]> DownloadFromS3(S3Location s3Location, long? fileSizeLimit,
            CancellationToken? cancellationToken)
        {
            try
            {
                // The limit goes to the client and is checked again once the bytes arrive.
                var bytes = await _s3Client.DownloadFile(s3Location.BucketName, s3Location.Key,
                    fileSizeLimit, cancellationToken);

                CheckIfDownloadedFileExceedSizeLimit(s3Location, fileSizeLimit, bytes);

                return bytes;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (FileSizeLimitExceededException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Error("Unknown error occurred when downloading file from S3 - location = " + s3Location.ToJson(),
                    e);
                throw new FailedToDownloadFileFromS3Exception(s3Location.BucketName, s3Location.Key,
                    "An unknown error occurred trying to download from S3.", e);
            }
        }

        private static void CheckIfDownloadedFileExceedSizeLimit(S3Location s3Location, long? fileSizeLimit, byte[] bytes)
        {
            // Example: with a limit of 1000 and 1500 downloaded bytes, the method throws
            // FileSizeLimitExceededException, with no actual size and with the S3-specific
            // exception as its cause.
            if (fileSizeLimit.HasValue && bytes.Length > fileSizeLimit.Value)
            {
                var cause = new S3FileSizeLimitExceededException(s3Location.BucketName, s3Location.Key, fileSizeLimit.Value);
                throw new FileSizeLimitExceededException(fileSizeLimit.AssertHasValue(), null, cause);
            }
        }
    }
}
