/*
 * Wraps TempFileFactory with a stored session id and passes that id into most calls so callers
 * need not repeat it. The id comes from the constructor or the write-only SessionId setter and may
 * stay null, in which case null is forwarded. AsCopyWithExactName is the exception: it forwards no
 * session id.
 */
using Lornetec.Utilities.NetStandard.Extensions;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.Utilities.NetStandard.Files
{
    public partial class SessionTempFileFactory
    {
        /// <summary>
        /// Read by the forwarding methods at call time, so a new value set through SessionId
        /// affects later calls only.
        /// </summary>
        private string sessionId;

        public string SessionId
        {
            set => this.sessionId = value;
        }

        public SessionTempFileFactory(string sessionId = null)
        {
            this.sessionId = sessionId;
        }

        public TempFile FromFileName(string filename)
        {
            return TempFileFactory.FromFileName(filename, this.sessionId);
        }

        public TempFile FromFileName(FileName fileName)
        {
            return TempFileFactory.FromFileName(fileName, this.sessionId);
        }

        public TempFile AsCopyWithExactName(FilePath filePath, FileName newName)
        {
            return TempFileFactory.AsCopyOfExistingFile(filePath, newName);
        }

        public TempFile AsCopyOfExistingFile(FilePath filePath)
        {
            return TempFileFactory.AsCopyOfExistingFile(filePath, null, this.sessionId);
        }

        public TempFile FromBytes(FileName fileName, byte[] bytes)
        {
            return TempFileFactory.FromBytes(fileName, bytes, this.sessionId);
        }

        public Directory GetTempDirectory(string? name = null)
        {
            // An explicit name wins; otherwise the session id names the directory, and null is
            // forwarded only when both are null.
            return TempFileFactory.GetTempDirectory(name ?? this.sessionId);
        }

        public async Task<TempFile> FromBytesAsync(FileName fileName,
            byte[] bytes,
            CancellationToken? cancellationToken = null)
        {
            return await TempFileFactory.FromBytesAsync(fileName, bytes, this.sessionId, cancellationToken);
        }

        public TempFile FromContent(FileName fileName, string content)
        {
            return TempFileFactory.FromContent(fileName, content, this.sessionId);
        }
    }
}
