using System;
using System.IO;
using System.Threading.Tasks;

namespace Lornetec.HttpListener.CompareTool.Services
{
    /// <summary>
    /// Interface for temporarily storing uploaded files with associated tokens.
    /// Tokens expire after a configurable time to prevent orphaned temp files.
    /// Implementations might optionally rely on idle detection using a "touch" functionality for token expiration.
    /// </summary>
    public interface IFileTokenService
    {
        /// <summary>
        /// Stores an uploaded file and returns a unique token for retrieval.
        /// </summary>
        /// <param name="fileStream">The uploaded file stream</param>
        /// <param name="originalFileName">Original name of the uploaded file</param>
        /// <returns>Unique token for accessing the file</returns>
        Task<string> StoreFileAsync(Stream fileStream, string originalFileName);

        /// <summary>
        /// Stores text content as a file and returns a unique token for retrieval.
        /// </summary>
        /// <param name="textContent">The text content to store</param>
        /// <param name="fileName">The filename to associate with the content (e.g., "document.txt", "document.html")</param>
        /// <returns>Unique token for accessing the file</returns>
        Task<string> StoreTextAsync(string textContent, string fileName = "text.txt");

        /// <summary>
        /// Resolves a token to the actual file path without extracting the stream.
        /// </summary>
        /// <param name="token">The token to resolve</param>
        /// <returns>The actual file path if found and not expired, null if token not found/expired</returns>
        Task<string?> ResolveTokenToFilePathAsync(string token);

        /// <summary>
        /// Retrieves a file by token and returns the stream once.
        /// For persistent tokens (comparison jobs), the token remains valid until explicitly deleted.
        /// For ephemeral tokens (text comparisons, primary-only), the token is single-use and deleted after retrieval.
        /// </summary>
        /// <param name="token">The token returned from StoreFileAsync</param>
        /// <returns>File stream and original filename if found, null if token not found</returns>
        Task<(Stream fileStream, string originalFileName)?> RetrieveFileAsync(string token);

        /// <summary>
        /// Retrieves a file as bytes.
        /// For persistent tokens (comparison jobs), the token remains valid and files can be retrieved multiple times.
        /// For ephemeral tokens (text comparisons, primary-only), the token is single-use.
        /// </summary>
        /// <param name="token">The token returned from StoreFileAsync</param>
        /// <returns>File bytes and original filename if found, null if token not found</returns>
        Task<(byte[] content, string originalFileName)?> RetrieveFileBytesAsync(string token);

        /// <summary>
        /// Removes expired tokens and their associated files.
        /// </summary>
        Task CleanupExpired();

        /// <summary>
        /// Debug method to log all current tokens and their file paths
        /// </summary>
        void LogCurrentTokens();

        /// <summary>
        /// Rediscovers stored tokens.
        /// </summary>
        Task RediscoverTokensAsync();
    }
    
    /// <summary>
    /// Task types for active task tracking
    /// </summary>
    public enum TaskType
    {
        Comparison,
        Export,
        ViewerOpening,
        BackgroundJob,
        DmsPicker,
        DmsQuery
    }
}
