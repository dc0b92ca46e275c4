using System;
using System.IO;
using System.Linq;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Files;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;
using static Lornetec.Sweeper.Tests.EngineTestSupport;

namespace Lornetec.Sweeper.Tests;

/// <summary>
/// Image cleaning runs ExifTool; these tests need the exiftool program on the PATH
/// (Debian: libimage-exiftool-perl) and do nothing without it.
/// </summary>
public class ImageCleanerTests
{
    private static byte[]? MakeJpegWithArtist()
    {
        // A GUID-named temp file keeps concurrent runs apart, and the finally block deletes it
        // whether tagging succeeds or not.
        var file = Path.Combine(Path.GetTempPath(), $"sweeper-{Guid.NewGuid():N}.jpg");
        try
        {
            using (var image = new Image<Rgb24>(16, 16, new Rgb24(200, 30, 30)))
            {
                image.SaveAsJpeg(file);
            }

            if (RunExifTool("-overwrite_original", "-Artist=Frank Photographer", "-Copyright=Frank 2024", file) is null)
            {
                return null;
            }

            return File.ReadAllBytes(file);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void Clean_removes_the_artist_and_keeps_the_copyright()
    {
        var jpeg = MakeJpegWithArtist();
        if (jpeg is null)
        {
            return; // exiftool is not installed
        }

        var engine = CreateEngine();
        // Scan and Clean each get their own stream over the same bytes, so the second call starts
        // at the first byte rather than where the scan stopped.
        var scan = engine.Scan(ConfigWith(Removing()), (FilePath)"photo.jpg", new MemoryStream(jpeg));
        Assert.Contains(scan.Entries, e => e.Entry.Kind == MetadataKind.Author);

        var (sanitized, report) = engine.Clean(ConfigWith(Removing(MetadataKind.Author)), (FilePath)"photo.jpg", new MemoryStream(jpeg));

        var file = Path.Combine(Path.GetTempPath(), $"sweeper-{Guid.NewGuid():N}.jpg");
        try
        {
            File.WriteAllBytes(file, ReadAll(sanitized));
            // -s prints short tag names, one per line. The null-forgiving operator assumes
            // exiftool still runs, as it did when the image was made.
            var tags = RunExifTool("-s", "-Artist", "-Copyright", file)!;
            Assert.DoesNotContain("Frank Photographer", tags);
            Assert.Contains("Frank 2024", tags);
        }
        finally
        {
            File.Delete(file);
        }

        Assert.Contains(report.Entries, e => e.Entry.Kind == MetadataKind.Author && e.Action is Engine.Policies.CleaningAction.Remove);
    }
}
