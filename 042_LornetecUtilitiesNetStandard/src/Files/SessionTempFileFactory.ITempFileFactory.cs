/*
 * Supplies the rest of the ITempFileFactory members as explicit implementations forwarding to the
 * static TempFileFactory. The creating members pass this.sessionId, so their files go where this
 * factory's other files go. The directory-length, root and enumeration members ignore the session
 * and report the shared root.
 */
using System.Collections.Generic;
using System.IO;

namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary>The <see cref="ITempFileFactory"/> members not written out in SessionTempFileFactory.cs, with the same session routing.</summary>
    public partial class SessionTempFileFactory : ITempFileFactory
    {
        /// <summary>
        /// Explicit implementation, so this overload is reachable only through an ITempFileFactory
        /// reference. It passes sessionId along with the other creating members.
        /// </summary>
        TempFile ITempFileFactory.FromBytes(string fileName, byte[] bytes)
            => TempFileFactory.FromBytes(fileName, bytes, this.sessionId);

        TempFile ITempFileFactory.FromContent(string fileName, string content)
            => TempFileFactory.FromContent(fileName, content, this.sessionId);

        TempFile ITempFileFactory.FromStream(string fileName, MemoryStream stream)
            => TempFileFactory.FromStream(fileName, stream, this.sessionId);

        TempFile ITempFileFactory.FromStream(FileName fileName, MemoryStream stream)
            => TempFileFactory.FromStream(fileName, stream, this.sessionId);

        /// <summary>A given new name is used exactly, like <see cref="AsCopyWithExactName"/>; without one the session's folder is used.</summary>
        TempFile ITempFileFactory.AsCopyOfExistingFile(FilePath filePath, FileName newName)
            => newName == null ? this.AsCopyOfExistingFile(filePath) : this.AsCopyWithExactName(filePath, newName);

        /// <summary>
        /// This forwards to the instance's own GetTempDirectory, not the static TempFileFactory
        /// one.
        /// </summary>
        Directory ITempFileFactory.GetNewTempDirectory(string name) => this.GetTempDirectory(name);

        int ITempFileFactory.GetApproxDirectoryLength() => TempFileFactory.GetApproxDirectoryLength();

        Directory ITempFileFactory.TempDirectory => TempFileFactory.TempDirectory;

        /// <summary>
        /// This covers every session's files under the shared root, not just this factory's
        /// session.
        /// </summary>
        IEnumerable<TempFile> ITempFileFactory.EnumerateAllExistingTempFiles() => TempFileFactory.EnumerateAllExistingTempFiles();

        IEnumerable<Directory> ITempFileFactory.EnumerateAllExistingTempDirectories() => TempFileFactory.EnumerateAllExistingTempDirectories();
    }
}
