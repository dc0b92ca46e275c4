/*
 * Covers FilePath and Directory values and the helpers around files and streams: name and parent
 * parsing, case-insensitive equality, the / operator for building paths, trimming, temporary
 * files, UNC path inspection, prefixed URL-safe Base64 and a stream wrapper that allows seeking
 * back. The Directory alias makes Directory mean the library type, so new Directory(...) builds a
 * path value.
 */
using System.IO;
using Lornetec.Utilities.NetStandard.Base64;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Streams;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;
using Xunit;

namespace Lornetec.Base.Tests
{
    public class FilePathTests
    {
        [Fact]
        public void NameAndExtensionComeFromLastSegment()
        {
            // Path.Combine uses the separator native to the OS that runs the tests.
            var path = new FilePath(Path.Combine("dir", "sub", "Contract.v2.DOCX"));

            Assert.Equal("Contract.v2", path.Name.WithoutExt);
            Assert.Equal(FileExtension.Docx, path.Extension);
            // The extension is recognised from the upper-case "DOCX", which makes IsWordDocument
            // true.
            Assert.True(path.IsWordDocument());
            Assert.Equal(new Directory(Path.Combine("dir", "sub")), path.Parent);
        }

        [Fact]
        public void EqualityIgnoresCase()
        {
            Assert.Equal(new FilePath("C:/A/b.pdf"), new FilePath("c:/a/B.PDF"));
            // A string converts to FilePath through an explicit cast, and == follows the same
            // case-insensitive rule.
            Assert.True(new FilePath("x.pdf") == (FilePath)"X.PDF");
        }

        [Fact]
        public void DirectoryCombinesWithFileName()
        {
            // "session".Dir() turns a string into a Directory, so the / operator can chain a
            // directory and then a file name.
            var path = new Directory("root") / "session".Dir() / FileName.Parse("a.txt");

            Assert.Equal(Path.Combine("root", "session", "a.txt"), path.ToString());
        }

        [Fact]
        public void TrimToLength_ShortensOnlyTheFileName()
        {
            var path = new Directory("dir") / FileName.Parse("abcdefghij.pdf");

            // The limit is four characters shorter, and only the file name shrinks, from
            // "abcdefghij.pdf" to "abcdef.pdf"; the directory part is untouched.
            var trimmed = path.TrimToLength(path.Length - 4);

            Assert.Equal(Path.Combine("dir", "abcdef.pdf"), trimmed.ToString());
        }

        [Fact]
        public void TempFile_FromBytes_WritesAndDisposableDeletes()
        {
            // ".bin" is not a listed extension, so the path reports Unknown.
            var tempFile = TempFileFactory.Default.FromBytes("probe.bin", new byte[] { 1, 2, 3 });
            using (var disposable = tempFile.AsDisposable())
            {
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(disposable.FilePath));
                Assert.Equal(FileExtension.Unknown, disposable.FilePath.Extension);
            }

            // Disposing the wrapper deletes the file.
            Assert.False(tempFile.FilePath.Exists);
        }

        [Fact]
        public void NetworkPath_ServerOfUncPath()
        {
            Assert.True(NetworkPath.IsNetworkPath(@"\\srv\share\a.docx"));
            // The server is the first segment after the leading backslashes.
            Assert.Equal("srv", NetworkPath.ServerOf(@"\\srv\share\a.docx"));
            Assert.False(NetworkPath.IsNetworkPath(@"C:\a.docx"));
            // A path with a drive letter counts as a drive path, not a network path.
            Assert.True(NetworkPath.IsDrivePath(@"C:\a.docx"));
        }

        [Fact]
        public void UrlSafeBase64_RoundTripsWithPrefix()
        {
            var bytes = new byte[] { 0xfb, 0xff, 0x01 };

            var encoded = UrlSafeBase64.EncodeWithPrefix(bytes);

            // The text starts with "base64:", uses '-' and '_' in place of '+' and '/', and has no
            // padding; Decode accepts this prefixed form.
            Assert.Equal("base64:-_8B", encoded);
            Assert.Equal(bytes, UrlSafeBase64.Decode(encoded));
        }

        [Fact]
        public void BufferingWrappedStream_AllowsSeekingBackOnForwardOnlyData()
        {
            var stream = new BufferingWrappedStream(new MemoryStream(new byte[] { 10, 20, 30, 40 }));
            var first = new byte[3];
            stream.Read(first, 0, 3);

            // After three bytes are read, seeking back to offset 1 must work, and the next byte
            // read is the second one, 20. Length reports all four bytes.
            stream.Seek(1, SeekOrigin.Begin);

            Assert.Equal(20, stream.ReadByte());
            Assert.Equal(4, stream.Length);
        }
    }
}
