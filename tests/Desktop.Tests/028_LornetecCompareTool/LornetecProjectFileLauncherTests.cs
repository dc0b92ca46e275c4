/*
 * Writes a saved project to disk as a zip archive holding an index.json and every file that index
 * names, opens it with LornetecProjectFileLauncher, and expects a Lornetec-output index to reach
 * the side-by-side post-processor exactly once and the open to report true. Each entry's content
 * is just its own name, so the entries exist but hold no real document data.
 */
using System.IO.Compression;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.DotLornetec;
using Lornetec.Json;
using Xunit;

namespace Lornetec.Desktop.Tests;

/// <summary>
/// Reopening a saved project file, which hands the rebuilt comparison to its post-processor.
/// </summary>
public class LornetecProjectFileLauncherTests
{
    [Fact]
    public void A_side_by_side_project_that_opens_reports_success()
    {
        var project = Project(new ProjectIndex
        {
            OutputType = ComparisonOutputDto.Lornetec,
            Changes = "changes.json",
            Scrollmap = "scrollmap.json",
            OldFile = "left/a.pdf",
            NewFile = "right/b.pdf",
        }, "changes.json", "scrollmap.json", "left/a.pdf", "right/b.pdf");
        var shown = new RecordingPostProcessor<SideBySidePdfComparisonResult>();
        // Only the side-by-side recorder is checked; the redline recorder is there so that a wrong
        // dispatch would leave shown.Runs at zero.
        var launcher = new LornetecProjectFileLauncher(shown, null!, new RecordingPostProcessor<DocxRedlineComparisonResult>(), null!);

        var opened = launcher.OpenProjectFile(project);

        Assert.Equal(1, shown.Runs);
        Assert.True(opened);
    }

    private static string Project(ProjectIndex index, params string[] entries)
    {
        var project = Path.Combine(Directory.CreateTempSubdirectory().FullName, "saved.lornetec");
        // With using var, the archive is disposed only after the return value has been computed,
        // so the zip is fully written before the caller opens it.
        using var zip = ZipFile.Open(project, ZipArchiveMode.Create);
        // Each name is paired with itself as text, so "left/a.pdf" holds the text "left/a.pdf";
        // index.json is appended last with the serialized index.
        foreach (var (name, text) in entries.Select(e => (e, e)).Append(("index.json", index.ToJson())))
        {
            // The writer is disposed before the next CreateEntry, because a ZipArchive in Create
            // mode allows only one open entry stream at a time.
            using var writer = new StreamWriter(zip.CreateEntry(name).Open());
            writer.Write(text);
        }
        return project;
    }

    private sealed class RecordingPostProcessor<T> : IPostProcessor<T> where T : IComparisonResult
    {
        public int Runs { get; private set; }

        public IPostProcessorResult Run(T result)
        {
            Runs++;
            // The result is null, so the test can only observe the call count and the Boolean
            // returned by OpenProjectFile.
            return null!;
        }
    }
}
