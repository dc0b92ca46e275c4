using System;
using System.IO;
using Lornetec.CDiff;
using Lornetec.Docx.Compare;
using Lornetec.Docx.Compare.Config;
using Lornetec.Monitoring;
using Lornetec.Monitoring.Metadata;
using Lornetec.Utilities.NetCore;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;

namespace Lornetec.Word.Tests;

/// <summary>
/// Shared setup of the tests that run the real DocxComparer: the diff's native library, a fresh temp folder per test
/// (deleted afterwards), and a comparer whose temp files go into that folder.
/// </summary>
public abstract class DocxCompareTestBase : IDisposable
{
    static DocxCompareTestBase()
    {
        // Same wiring as CDiffModule: the diff's native library is loaded from <assembly dir>/linux.
        new NativeLibraryLoader().Initialize(typeof(SuffixAutomaton).Assembly);
    }

    protected DocxCompareTestBase(string folderPrefix)
    {
        Folder = Path.Combine(Path.GetTempPath(), folderPrefix + Guid.NewGuid().ToString("N"));
        System.IO.Directory.CreateDirectory(Folder);
    }

    protected string Folder { get; }

    public void Dispose() => System.IO.Directory.Delete(Folder, recursive: true);

    protected string WriteDocx(string name, params string[] paragraphs) => ComparableDocx.Write(Folder, name, paragraphs);

    protected CustomTempFileFactory NewTempFileFactory() => new(new Directory(Folder));

    protected static DocxComparer NewComparer(CustomTempFileFactory temp)
    {
        var context = new TrackContext();
        var reporting = new DocxReporting(new TrackMessageUtils(context, new DeleteTrackMetadataResolver(context)));
        return new DocxComparer(new CurrentTimeService(), reporting, temp);
    }

    protected DocxOutputOptions NewOutputOptions() =>
        new() { RevisionFilePath = Path.Combine(Folder, "revision.docx"), RunValidation = false };
}
