using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Sources;

/// <summary>Lists folder and file-list sources from this machine; every other source, and a file list's
/// non-local files, go to the wrapped intake.</summary>
public sealed class LocalSources(ISourceIntake dms) : ISourceIntake
{
    public IntakeListing List(NewSourceDto source, IReadOnlyList<string> library) =>
        Reaching(source, library, dms.List);

    /// <summary>The listing checked against an earlier reading of the same source; local files that no
    /// longer exist are left out.</summary>
    public IntakeListing Check(NewSourceDto source, IReadOnlyList<string> library, IReadOnlyList<SourceCheck> earlier) =>
        Reaching(source, library, (s, l) => dms.Check(s, l, earlier), distrustingChanged: true);

    /// <summary>
    /// Only document-system workspaces have a preview; every other source gets null.
    /// </summary>
    public SourcePreviewDto? Preview(NewSourceDto source) =>
        source is NewSourceDmsWorkspaceDto ? dms.Preview(source) : null;

    /// <summary>A folder is listed here; a file list's local files are read here and the rest are passed
    /// on, the result kept in the list's order; any other source is passed on whole.</summary>
    static IntakeListing Reaching(NewSourceDto source, IReadOnlyList<string> library,
        Func<NewSourceDto, IReadOnlyList<string>, IntakeListing> dms, bool distrustingChanged = false)
    {
        if (source is NewSourceFolderDto folder) return List(folder);
        if (source is NewSourceFilesDto files)
        {
            // When checking, vanished local files are dropped here, since LocalFile would throw
            // sourceUnreachable for them.
            var inFolder = files.Files.Where(f => f.Ref is SourceRefLocal l
                && (!distrustingChanged || File.Exists(l.Path))).ToList();
            var remote = files.Files.Where(f => f.Ref is not SourceRefLocal).ToList();
            // The document system is called only when non-local files exist, and sees only those.
            var more = remote.Count > 0 ? dms(files with { Files = remote }, library).Files : [];
            var all = inFolder.Select(f => LocalFile(f.Name, ((SourceRefLocal) f.Ref).Path))
                .Concat(more).ToList();
            // Rebuilt in request order by matching Ref; files without a match are left out, and a
            // repeated reference appears twice.
            return new IntakeListing([.. files.Files.Select(f => all.FirstOrDefault(x => x.Ref == f.Ref)).OfType<IntakeFile>()], 0);
        }
        return dms(source, library);
    }

    /// <summary>The folder's visible files that match the name filter, in name order; those whose type is
    /// not taken are counted as excluded.</summary>
    static IntakeListing List(NewSourceFolderDto f)
    {
        if (!Directory.Exists(f.Path)) throw new BindQueryException("sourceUnreachable");
        // Hidden and system files are skipped and not counted as excluded; sorting is by full
        // path, ignoring case.
        var matching = Directory.EnumerateFiles(f.Path, "*", f.IncludeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
            .Where(p => (File.GetAttributes(p) & (FileAttributes.Hidden | FileAttributes.System)) == 0)
            .Where(p => SourceFiles.Named(f.NameFilter, Path.GetFileName(p)))
            .Order(StringComparer.OrdinalIgnoreCase).ToList();
        var included = matching.Where(p => SourceFiles.Takes(f.FileTypes, p)).ToList();
        // Excluded counts matching files of an untaken type: 10 matching, 7 taken, gives 3.
        return new IntakeListing([.. included.Select(p => LocalFile(Path.GetFileName(p), p))], matching.Count - included.Count);
    }

    /// <summary>A local file whose bytes are read when asked for; a missing file is reported as
    /// unreachable.</summary>
    static IntakeFile LocalFile(string name, string path)
    {
        if (!File.Exists(path)) throw new BindQueryException("sourceUnreachable", new Dictionary<string, object?> { ["path"] = path });
        // Bytes are read on each call, so a file changed after listing yields its current
        // contents.
        return new IntakeFile(name, new SourceRefLocal { Path = path }, () => File.ReadAllBytes(path));
    }
}
