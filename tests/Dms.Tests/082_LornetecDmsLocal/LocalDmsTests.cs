using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.Local;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;
using LocalFile = Lornetec.Dms.LocalFile;

namespace Lornetec.Dms.Tests;

/// <summary>
/// The local file system used as a DMS: open a document from a folder, refresh it, and save a
/// result back beside it.
/// </summary>
public sealed class LocalDmsTests : IDisposable
{
    /// <summary>
    /// A unique folder per test instance, created in the constructor and deleted with its contents
    /// in Dispose.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "LocalDmsTests_" + Guid.NewGuid().ToString("N"));

    public LocalDmsTests() => System.IO.Directory.CreateDirectory(_folder);

    public void Dispose() => System.IO.Directory.Delete(_folder, true);

    private string WriteDocument(string name, string content)
    {
        var path = Path.Combine(_folder, name);
        File.WriteAllText(path, content);
        return path;
    }

    [Fact]
    public async Task Open_refresh_and_save_back_as_a_new_document()
    {
        var source = WriteDocument("contract.docx", "v1");

        // Open: resolve the path to an input file and load a working copy.
        var input = (LocalInputFile)new LocalInputResourceIdentifierResolver().Resolve(source);
        Assert.Equal(FileSource.Local, input.Source);
        Assert.Equal("contract.docx", input.DisplayFileName.ToString());

        var loader = new LocalInputFileLoader();
        LocalFile copy = await loader.LoadAsync(input, CancellationToken.None);
        // The loader works on a copy, so the source file is never opened in place.
        Assert.NotEqual(source, (string)copy.FilePath);
        Assert.Equal("v1", File.ReadAllText(copy.FilePath));

        // Unchanged source: the current copy is kept.
        Assert.Null(await loader.TryRefreshAsync(input, copy, CancellationToken.None));

        // A newer version of the document on disk gives a fresh copy.
        File.WriteAllText(source, "v2");
        // The write time is pushed an hour ahead so the source is surely later than the copy,
        // whatever the file system's timestamp resolution.
        File.SetLastWriteTime(source, DateTime.Now.AddHours(1));
        // Returns null while the source is unchanged, and a new copy once it is newer.
        LocalFile refreshed = await loader.TryRefreshAsync(input, copy, CancellationToken.None);
        Assert.NotNull(refreshed);
        Assert.Equal("v2", File.ReadAllText(refreshed.FilePath));

        // Save a result back through the saver SaveOutputExporter hands a single result to: the
        // dialog starts in the opened document's folder and the file lands there.
        var result = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
        File.WriteAllText(result, "redline");
        // Stands for the user accepting this path in the save dialog.
        var dialog = new FakeSaveDialog(Path.Combine(_folder, "contract redline.pdf"));
        var location = new FakeLocation();

        // The last argument is the folder the dialog starts in: the opened document's own folder.
        bool saved = new LocalFileSaver(new InlineDispatcher(), dialog, location)
            .SaveFile("Save Comparison Output", "contract redline.pdf", "pdf", result, Path.GetDirectoryName(input.ResourcePath));

        Assert.True(saved);
        Assert.Equal(_folder, dialog.InitialDirectory);
        Assert.Equal("contract redline.pdf", dialog.InitialFileName);
        Assert.Equal("redline", File.ReadAllText(Path.Combine(_folder, "contract redline.pdf")));
        // The source is untouched; the result is saved as a separate file beside it.
        Assert.Equal("v2", File.ReadAllText(source));
        // A successful save records the destination folder as the previous location.
        Assert.Equal(_folder, location.PreviousLocation);
        // The result was written outside the test folder, so it is removed here.
        File.Delete(result);
    }

    [Fact]
    public void Cancelled_save_dialog_copies_nothing_and_keeps_the_previous_location()
    {
        var result = WriteDocument("out.pdf", "x");
        var location = new FakeLocation { PreviousLocation = "kept" };

        // An empty answer from the dialog stands for the user cancelling.
        bool saved = new LocalFileSaver(new InlineDispatcher(), new FakeSaveDialog(""), location)
            .SaveFile("Save Comparison Output", "out.pdf", "pdf", result);

        Assert.False(saved);
        // Only the original file is left in the folder.
        Assert.Equal(new[] { result }, System.IO.Directory.GetFiles(_folder));
        Assert.Equal("kept", location.PreviousLocation);
    }

    [Fact]
    public void Saving_several_files_into_a_folder_keeps_existing_documents()
    {
        WriteDocument("report.pdf", "old");
        var sources = Path.Combine(_folder, "src");
        System.IO.Directory.CreateDirectory(sources);
        var a = Path.Combine(sources, "a.pdf");
        var b = Path.Combine(sources, "b.pdf");
        File.WriteAllText(a, "A");
        File.WriteAllText(b, "B");
        var progress = new List<(int, int)>();
        var location = new FakeLocation();
        // The folder picker answers with the test folder; the save dialog double answers with an
        // empty path.
        var exporter = new SaveOutputExporter(new LocalFileSaver(new InlineDispatcher(), new FakeSaveDialog(""), location), new FakeFolderPicker(_folder), location);

        // Both targets are named "report.pdf" and that file already exists, so the new files get "
        // (1)" and " (2)" instead of overwriting it.
        ExporterResult saved = exporter.Export(
            new[] { new ExportTarget(a, new FileName("report.pdf")), new ExportTarget(b, new FileName("report.pdf")) },
            new ExporterOptions(ExportInitialDirectoryPolicy.None) { OnProgress = (done, total) => progress.Add((done, total)) });

        Assert.True(saved.Success);
        Assert.Equal("old", File.ReadAllText(Path.Combine(_folder, "report.pdf")));
        Assert.Equal("A", File.ReadAllText(Path.Combine(_folder, "report (1).pdf")));
        Assert.Equal("B", File.ReadAllText(Path.Combine(_folder, "report (2).pdf")));
        // Progress is reported once before the first file and after each file: (0,2), (1,2),
        // (2,2).
        Assert.Equal(new[] { (0, 2), (1, 2), (2, 2) }, progress);
    }

    [Fact]
    public void Export_with_no_files_fails()
    {
        var location = new FakeLocation();
        var exporter = new SaveOutputExporter(new LocalFileSaver(new InlineDispatcher(), new FakeSaveDialog(""), location), new FakeFolderPicker(_folder), location);

        // An empty target list is a failure, not a successful no-op.
        Assert.False(exporter.Export(Array.Empty<ExportTarget>()).Success);
    }

    [Fact]
    public void Quick_save_overwrites_in_the_configured_folder_with_the_source_extension()
    {
        WriteDocument("memo.pdf", "old");
        var result = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
        File.WriteAllText(result, "new");

        // The target is named "memo.docx" but the result is a pdf. It lands as "memo.pdf",
        // replacing the existing file there.
        ExporterResult saved = new OneClickSaveOutputExporter().Export(
            new[] { new ExportTarget(result, new FileName("memo.docx")) },
            new ExporterOptions(ExportInitialDirectoryPolicy.None, null, new ExporterQuickSaveOptions(_folder, false)));

        Assert.True(saved.Success);
        Assert.Equal("new", File.ReadAllText(Path.Combine(_folder, "memo.pdf")));
        File.Delete(result);
    }

    [Fact]
    public async Task A_file_url_resolves_to_the_file_it_names()
    {
        var source = WriteDocument("memo.docx", "v1");

        var input = (LocalInputFile)new LocalInputResourceIdentifierResolver().Resolve(new Uri(source).AbsoluteUri);
        LocalFile copy = await new LocalInputFileLoader().LoadAsync(input, CancellationToken.None);

        Assert.Equal("v1", File.ReadAllText(copy.FilePath));
    }

    /// <summary>
    /// Drive paths with either slash, file URLs in any case, UNC and "\??\" paths are accepted.
    /// Relative paths, http links and blanks are not.
    /// </summary>
    [Theory]
    [InlineData(@"C:\docs\a.docx", true)]
    [InlineData("c:/docs/a.docx", true)]
    [InlineData("FILE:///docs/a.docx", true)]
    [InlineData(@"\\server\share\a.docx", true)]
    [InlineData(@"\??\C:\a.docx", true)]
    [InlineData("docs/a.docx", false)]
    [InlineData("https://example.com/a.docx", false)]
    [InlineData(" ", false)]
    public void Resolver_accepts_only_file_urls_and_absolute_windows_paths(string identifier, bool expected)
    {
        Assert.Equal(expected, new LocalInputResourceIdentifierResolver().CanHandle(identifier));
    }

    [Fact]
    public void Local_input_file_rejects_an_empty_path_and_compares_by_path()
    {
        Assert.Throws<ArgumentException>(() => new LocalInputFile(""));
        IInputFile one = new LocalInputFile("/docs/a.docx");
        Assert.True(one.Equals(new LocalInputFile("/docs/a.docx")));
        // Paths compare case-sensitively, so "a.docx" and "A.docx" are different files.
        Assert.False(one.Equals(new LocalInputFile("/docs/A.docx")));
    }

    private sealed class FakeFolderPicker(string? answer) : IFolderPickerDialogService
    {
        /// <summary>
        /// Returns the configured answer as is, null included.
        /// </summary>
        public string Show(string? initialSaveLocation = null) => answer!;
    }
}
