using System;
using System.IO;
using System.Threading.Tasks;
using Lornetec.CompareMessaging.FileAccessUtils.S3;
using log4net;

namespace Lornetec.CompareMessaging.FileAccessUtils
{
    /// <summary>
    /// Comparison files on the local disk, laid out by the same keys as in S3.
    /// </summary>
    public class LocalFilesAccess
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LocalFilesAccess));

        private readonly LocalPathsResolver _localPathsResolver;
        private readonly ResultsKeyResolver _resultsKeyResolver;

        public LocalFilesAccess(LocalPathsResolver localPathsResolver, ResultsKeyResolver resultsKeyResolver)
        {
            _localPathsResolver = localPathsResolver;
            _resultsKeyResolver = resultsKeyResolver;
        }

        /// <summary>
        /// Writes the rest of the stream to the file, creating its directory and replacing an
        /// existing file.
        /// </summary>
        public static async Task Upload(Stream stream, string filePath)
        {
            var directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }

            using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                await stream.CopyToAsync(fileStream);
            }
        }

        public static async Task<byte[]> Download(string filePath)
        {
            return await System.IO.File.ReadAllBytesAsync(filePath);
        }

        /// <summary>
        /// Deletes the directory holding all files of one comparison. As with S3, blank
        /// identifiers are rejected because they would widen the deletion to other comparisons.
        /// </summary>
        public void Delete(string accountIdentifier, string comparisonId)
        {
            if (string.IsNullOrWhiteSpace(accountIdentifier))
                throw new ArgumentOutOfRangeException(nameof(accountIdentifier), accountIdentifier,
                    "An empty account identifier was given for deleting a comparison.");

            if (string.IsNullOrWhiteSpace(comparisonId))
                throw new ArgumentOutOfRangeException(nameof(comparisonId), comparisonId,
                    "An empty comparison identifier was given for deleting a comparison.");

            var directory = _localPathsResolver.KeyToLocalFilePath(_resultsKeyResolver.KeyForComparison(accountIdentifier, comparisonId));
            if (!System.IO.Directory.Exists(directory))
            {
                Logger.Info($">> No local files found to delete for comparison \"{accountIdentifier}/{comparisonId}\".");
                return;
            }

            System.IO.Directory.Delete(directory, recursive: true);
            Logger.Info($">> Deleted local files for comparison \"{accountIdentifier}/{comparisonId}\".");
        }
    }
}
