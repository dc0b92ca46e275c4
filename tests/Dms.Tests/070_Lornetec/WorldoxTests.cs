using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.Local;
using Lornetec.Dms.Worldox;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;
using LocalFile = Lornetec.Dms.LocalFile;

namespace Lornetec.Dms.Tests;

/// <summary>
/// Worldox keeps its documents as files on disk and hooks the Windows open and save dialogs, so the
/// client only ever sees file paths: a temporary folder plays the Worldox cabinet, and the save dialog
/// double answers with a path in it, as the Worldox save dialog would.
/// </summary>
public sealed class WorldoxTests : IDisposable
{
    private readonly string _cabinet = Path.Combine(Path.GetTempPath(), "WorldoxTests_" + Guid.NewGuid().ToString("N"));

    public WorldoxTests() => System.IO.Directory.CreateDirectory(_cabinet);

    public void Dispose() => System.IO.Directory.Delete(_cabinet, true);

    [Fact]
    public async Task Pick_open_and_save_a_result_back_as_a_new_document()
    {
        var document = Path.Combine(_cabinet, "00012345.docx");
        File.WriteAllText(document, "v1");

        // Pick: the selector turns each path the Worldox dialog returns into a descriptor.
        var picked = new WorldoxFileDescriptor(document);
        Assert.Equal(FileSource.Local, picked.Source);
        Assert.Equal("00012345.docx", picked.DisplayFileName.ToString());

        // Open: a working copy, refreshed only when the document changes in the cabinet.
        var loader = new WorldoxInputFileLoader();
        LocalFile copy = await loader.LoadAsync(picked, CancellationToken.None);
        Assert.NotEqual(document, (string)copy.FilePath);
        Assert.Equal("v1", File.ReadAllText(copy.FilePath));
        Assert.Null(await loader.TryRefreshAsync(picked, copy, CancellationToken.None));

        // Save back through the saver WorldoxOutputExporter hands the result to: the dialog starts in
        // the document's folder and the result lands in the cabinet as a new document.
        var result = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
        File.WriteAllText(result, "redline");
        var dialog = new FakeSaveDialog(Path.Combine(_cabinet, "00012345 redline.pdf"));
        var location = new FakeLocation();

        bool saved = new LocalFileSaver(new InlineDispatcher(), dialog, location)
            .SaveFile("Worldox", "00012345 redline", "pdf", result, Path.GetDirectoryName(picked.ResourcePath));

        Assert.True(saved);
        Assert.Equal(_cabinet, dialog.InitialDirectory);
        Assert.Equal("redline", File.ReadAllText(Path.Combine(_cabinet, "00012345 redline.pdf")));
        Assert.Equal("v1", File.ReadAllText(document));
        Assert.Equal(_cabinet, location.PreviousLocation);
        File.Delete(result);
    }
}
