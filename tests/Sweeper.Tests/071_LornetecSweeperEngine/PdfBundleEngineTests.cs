/*
 * Checks that the PDF bundle and conversion engines turn damaged zip inputs into recorded
 * EngineFailure issues instead of failing the whole call. Bundle gets an 8-byte non-zip and a zip
 * with corrupted entry data, and must still return a non-empty PDF with one failure for each
 * input. Convert gets a zip cut in half, and must hand back its exact bytes under the same name
 * with a single failure. Both tests pass a converter that supports no extension.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Sweeper.Tests;

public class PdfBundleEngineTests
{
    [Fact]
    public void Bundle_records_an_issue_for_each_broken_zip_and_still_returns_a_pdf()
    {
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, leaveOpen: true))
        using (var entry = archive.CreateEntry("a.pdf").Open())
        {
            // The fixed seed gives the same archive bytes on every run, so the fixed damage
            // offsets below always hit the same place. The 2500 random bytes barely compress, so
            // the entry's compressed data runs to well over 140 bytes.
            var data = new byte[5000];
            new Random(1).NextBytes(data);
            Array.Fill(data, (byte)'x', 0, 2500);
            entry.Write(data);
        }

        // Damage the compressed data of the only entry; the central directory stays intact.
        var broken = zip.ToArray();
        // Offsets 90 to 139 (50 bytes) lie past the short local header of "a.pdf" and inside its
        // compressed data. XOR with 0x5a changes every one of those bytes.
        for (int i = 90; i < 140; i++)
        {
            broken[i] ^= 0x5a;
        }

        // There are two inputs, and the test expects two EngineFailure issues, one for each.
        var (pdf, _, issues) = PdfBundleEngine.Bundle(
            new NoConverter(), NullPasswordResolver.Instance, null, new FileName("bundle.pdf"),
            [
                ((FilePath)"garbage.zip", new MemoryStream(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 })),
                ((FilePath)"broken.zip", new MemoryStream(broken)),
            ]);

        Assert.True(pdf.Length > 0);
        Assert.Equal(2, issues.Count(i => i.Issue is Engine.Reports.Issue.EngineFailure));
    }

    [Fact]
    public void Convert_records_an_issue_for_a_truncated_zip_and_returns_its_original_bytes()
    {
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, leaveOpen: true))
        using (var entry = archive.CreateEntry("a.txt").Open())
        {
            entry.Write(new byte[100]);
        }

        // Cutting the archive in half drops its central directory.
        var truncated = zip.ToArray()[..(int)(zip.Length / 2)];

        var (result, name, issues) = PdfConversionEngine.Convert(
            new NoConverter(), NullPasswordResolver.Instance, null, (FilePath)"truncated.zip",
            new MemoryStream(truncated));

        Assert.Equal("truncated.zip", name.ToString());
        // The cast relies on Convert handing the input back as a MemoryStream.
        Assert.Equal(truncated, ((MemoryStream)result).ToArray());
        Assert.IsType<Engine.Reports.Issue.EngineFailure>(Assert.Single(issues).Issue);
    }

    private sealed class NoConverter : IDocumentToPdfConverter
    {
        /// <summary>
        /// Reports every extension as unsupported, so no document is handed to Convert for PDF
        /// conversion.
        /// </summary>
        public bool IsSupported(FileExtension ext) => false;

        public Stream Convert(FileExtension ext, Stream source, string? password = null) =>
            throw new NotSupportedException();
    }
}
