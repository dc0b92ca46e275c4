/*
 * Checks how MIP classification treats an unprotected .docx, an empty stream and a path that
 * cannot exist, through MipSniffer.Classify and MipProtectedFileOpener.Classify, whose
 * SniffCompleted flag separates a file that was read from one that could not be opened.
 */
using System.IO;
using System.IO.Compression;
using Lornetec.Office.Mip;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Formats.Tests;

public class MipSnifferTests
{
    private static string WriteUnprotectedDocx()
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".docx");
        // The writer is disposed at the end of this block, before the archive, so the entry is
        // flushed and the file is complete when the path is returned.
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
        {
            using var writer = new StreamWriter(zip.CreateEntry("word/document.xml").Open());
            writer.Write("<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body/></w:document>");
        }
        return path;
    }

    [Fact]
    public void UnprotectedDocxIsPlain()
    {
        var path = WriteUnprotectedDocx();
        try
        {
            var result = MipSniffer.Classify(path);
            Assert.Equal(MipFileClass.Plain, result.Class);

            var classification = MipProtectedFileOpener.Classify(new FilePath(path));
            Assert.False(classification.IsRmsProtected);
            Assert.True(classification.SniffCompleted);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void EmptyFileIsUnknown()
    {
        using var stream = new MemoryStream();
        Assert.Equal(MipFileClass.Unknown, MipSniffer.Classify(stream).Class);
    }

    [Fact]
    public void MissingFileIsUnreadable()
    {
        // The random directory is never created, so the file cannot be opened at all.
        var classification = MipProtectedFileOpener.Classify(
            new FilePath(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "absent.docx")));
        Assert.Equal(MipFileClass.Unknown, classification.Class);
        Assert.False(classification.SniffCompleted);
    }
}
