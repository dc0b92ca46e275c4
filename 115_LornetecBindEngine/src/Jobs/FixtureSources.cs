/*
 * Serves made-up intake listings and previews for sources added to Bind, so the engine can run
 * without a real share or document system. Preview, and List for any source but the named
 * workspace, start from Breakdown. Breakdown takes a tally from the fixture table, the fallback or
 * the uploaded files themselves, then scales it by the source's settings. List turns that tally
 * into named files whose content is generated when read; the named workspace instead lists the
 * injected library documents. Check lists again, but uploaded files need an earlier Opened check,
 * and the named workspace gains a revised, a moved and a new filing.
 */
using System.Text;
using Lornetec.Bind.Types;
using Lornetec.Utilities;

namespace Lornetec.Bind.Engine.Jobs;

/// The workspace fake. Adding a source asks Bind to look at what is there. All this shows is a
/// made-up breakdown by type, with something encrypted to reject and something unsupported to skip.
public sealed class FixtureSources(
    IReadOnlyList<LibraryDocument> workspace,
    // When set, local paths are shown relative to this root.
    string? sandbox = null) : ISourceIntake
{
    /// <summary>
    /// Documents that List reports for the named workspace; each needs at least one version, since
    /// List takes the highest.
    /// </summary>
    private readonly IReadOnlyList<LibraryDocument> workspace = workspace;

    private readonly string? sandbox = sandbox;

    /// <summary>
    /// Selects the special listing in List and Check and also keys the fixture table.
    /// </summary>
    public const string WorkspaceId = "CL-2026-000123";

    public IntakeListing List(NewSourceDto source, IReadOnlyList<string> library)
    {
        // For the named workspace, the listing is the injected documents rather than the fixture
        // tally, with nothing filtered out.
        if (source is NewSourceDmsWorkspaceDto { WorkspaceId: WorkspaceId })
        {
            // The workspace's password-protected filing is the one that cannot be read at all.
            var damaged = Fixtures[WorkspaceId].PasswordProtected.Select(n => Path.GetFileNameWithoutExtension(n)).ToHashSet();

            // A document counts as encrypted when its title equals a password-protected fixture
            // name with the extension dropped.
            return new(
                [
                    .. workspace.Select(d => new IntakeFile(d.Title + ".pdf", d.Source, () => SyntheticPdf.Of(d.Title, 1, d.PageCount))
                    {
                        Id = d.Id,
                        Date = d.Date,
                        PageCount = d.PageCount,
                        Encrypted = damaged.Contains(d.Title),
                        Version = d.Versions.Max(v => v.Version)
                    })
                ],
                0);
        }

        var b = Breakdown(source);
        // Uploaded files already carry their own names, so password-protected and unsupported
        // names are put first only for folders and workspaces.
        IEnumerable<string> flagged = source is NewSourceFilesDto ? [] : b.PasswordProtected.Concat(b.Unsupported);
        // Generated names cycle through the type's titles and number from 001, so PDF index 1 is
        // Invoice 002.pdf and index 5 wraps to Bank statement 006.pdf.
        var names = source is NewSourceFilesDto files
            ? files.Files.Select(f => f.Name)
            : b.ByType.SelectMany(t => Enumerable.Range(0, t.Count)
                .Select(i => $"{Titles[t.Type][i % Titles[t.Type].Length]} {i + 1:D3}{Extensions[t.Type]}"));

        // What the type filter hides is what the same source lists with every type.
        var filteredOut = source switch
        {
            NewSourceFolderDto f => Breakdown(f with { FileTypes = [] }).Total - b.Total,
            NewSourceDmsWorkspaceDto w => Breakdown(w with { FileTypes = [] }).Total - b.Total,
            _ => 0
        };

        // Flagged names count toward Total, so Take drops generated names to make room for them;
        // the position feeds page count and reference in Listed.
        return new([.. flagged.Concat(names).Take(b.Total).Select((name, i) => Listed(source, b, name, i))], filteredOut)
        {
            // Filled from the front of the caller's library list, and shorter when that list is
            // shorter than the scaled count.
            AlreadyInLibrary = [.. library.Take(b.AlreadyInLibrary)]
        };
    }

    private IntakeFile Listed(NewSourceDto source, Previewed b, string name, int i)
    {
        // Page count follows from position and lies between 1 and 23: index 4 gives 1 + 28 % 23 =
        // 6.
        var pages = 1 + i * 7 % 23;
        // An extension that does not convert, or the Damaged marker in the name, makes the file
        // unreadable: zero pages, and it reads back as plain text bytes rather than a PDF.
        var unreadable = !SourceFiles.Converts(name) || name.Contains(Damaged, StringComparison.Ordinal);
        var reference = RefFor(source, name, i);
        // The display string is written into the generated content: a local path, relative when a
        // sandbox root is set, or the document system and id.
        var shown = reference switch
        {
            SourceRefLocal l => sandbox is null ? l.Path : Path.GetRelativePath(sandbox, l.Path),
            SourceRefDms d => $"{d.System} {d.Id}",
            _ => name
        };

        return new IntakeFile(name, reference, () => unreadable
            ? Encoding.UTF8.GetBytes("unsupported " + shown)
            : SyntheticPdf.Of(Path.GetFileNameWithoutExtension(name), 1, pages, shown))
        {
            PageCount = unreadable ? 0 : pages,
            Encrypted = b.PasswordProtected.Contains(name)
        };
    }

    public IntakeListing Check(NewSourceDto source, IReadOnlyList<string> library, IReadOnlyList<SourceCheck> earlier)
    {
        // Uploaded files can be listed only after an earlier Opened check for the uploaded-files
        // system; otherwise Check throws sourceUnreachable.
        if (source is NewSourceFilesDto && !earlier.Any(c => c is SourceCheck.Opened { System: DmsSystem.UploadedFiles }))
        {
            throw new BindQueryException("sourceUnreachable", null);
        }

        var listing = List(source, library);

        // A filing that has been revised since the run scanned it appears again with the extra
        // version, so the next run reads it once more. Only on the named workspace, which is the
        // one the scenario drives.
        return source is NewSourceDmsWorkspaceDto { WorkspaceId: WorkspaceId }
            ? listing with
            {
                Files =
                [
                    .. listing.Files.Select(f => f.Id is "a2"
                        ? f with
                        {
                            // The replacement is still password-protected.
                            Version = f.Version + 1,
                            Encrypted = true,
                            PageCount = 0,
                            Read = () => SyntheticPdf.Of(f.Title, 2, f.PageCount)
                        }
                        // A filing moved between folders since the last scan.
                        : f.Id is "b2" ? f with { Location = "Witness statements/Signed", MovedFrom = "Witness statements/Drafts" } : f),
                    new IntakeFile("Hearing note, 14 October.pdf",
                        new SourceRefDms { System = DmsSystem.Worldox, Id = $"{WorkspaceId}!hearing-note" },
                        () => SyntheticPdf.Of("Hearing note, 14 October", 1, 12))
                    {
                        PageCount = 12,
                        Location = "Correspondence"
                    }
                ]
            }
            : listing;
    }

    /// One folder holds everything the fake produces, and which of it counts depends on the rest
    /// of the settings, so the tally is derived rather than stored.
    private static readonly Dictionary<string, Contents> Fixtures = new(StringComparer.Ordinal)
    {
        // The named workspace; its password-protected filing marks a library document as encrypted.
        [WorkspaceId] = new(
            [(FileType.Pdf, 5), (FileType.Word, 3), (FileType.Email, 1)],
            [],
            ["Witness statement of B. Jones.pdf"],
            AlreadyInLibrary: 0),
        [@"\\fs01\matters\CL-2026-000123\Disclosure"] = new(
            [(FileType.Pdf, 128), (FileType.Word, 51), (FileType.Spreadsheet, 12), (FileType.Email, 25), (FileType.Image, 3), (FileType.Other, 2)],
            ["Site photos.heic", "Ground floor plan.dwg"],
            ["Bank statements 2025.pdf", "Payslips January to March 2026.pdf", "GP records.pdf"],
            AlreadyInLibrary: 7)
    };

    /// <summary>
    /// Raw tally for one source before any settings apply.
    /// </summary>
    private sealed record Contents(
        (FileType Type, int Count)[] ByType,
        string[] Unsupported,
        string[] PasswordProtected,
        int AlreadyInLibrary);

    /// <summary>
    /// Tally after Breakdown has applied the type filter and scaling; Total leaves out files
    /// already in the library.
    /// </summary>
    private sealed record Previewed(
        (FileType Type, int Count)[] ByType,
        string[] Unsupported,
        string[] PasswordProtected,
        int Total,
        int AlreadyInLibrary);

    /// <summary>
    /// Used for folders and workspaces not in the table, and for other source kinds, which look up
    /// an empty key.
    /// </summary>
    private static readonly Contents Fallback = new([(FileType.Pdf, 18), (FileType.Word, 6), (FileType.Email, 4)], [], [], 0);

    /// A name holding this marks a file that cannot be read.
    public const string Damaged = "(damaged)";

    /// <summary>
    /// Uploaded files are counted by each file's type, and those whose name does not convert are
    /// listed as unsupported.
    /// </summary>
    private static Contents Lookup(NewSourceDto a) =>
        a is NewSourceFilesDto files
            ? new Contents(
                [.. files.Files.GroupBy(f => f.Type).Select(g => (g.Key, g.Count()))],
                [.. files.Files.Select(f => f.Name).Where(n => !SourceFiles.Converts(n))],
                [],
                AlreadyInLibrary: 0)
            : Fixtures.GetValueOrDefault(a switch
            {
                NewSourceFolderDto f => f.Path,
                NewSourceDmsWorkspaceDto w => w.WorkspaceId,
                _ => ""
            }) ?? Fallback;

    private static Previewed Breakdown(NewSourceDto a)
    {
        var c = Lookup(a);

        // Uploaded files take the default: subfolders included, every type, no name filter and no
        // folder, so their factor is 1.
        var (includeSub, types, nameFilter, folder) = a switch
        {
            NewSourceFolderDto f => (f.IncludeSubfolders, f.FileTypes, f.NameFilter, (string?)null),
            NewSourceDmsWorkspaceDto w => (w.IncludeSubfolders, w.FileTypes, w.NameFilter, w.Folder),
            _ => (true, (IReadOnlyList<FileType>)[], (string?)null, (string?)null)
        };

        // Each narrowing setting multiplies in: a folder 0.3, leaving out subfolders 0.4, a name
        // filter 0.15, so a folder without subfolders keeps 0.12.
        var factor = (folder is not null ? 0.3 : 1d) * (includeSub ? 1d : 0.4) * (nameFilter is not null ? 0.15 : 1d);

        // An empty type list keeps every type.
        bool Keep(FileType type) => types.Count is 0 || types.Contains(type);

        // Name lists shrink by the same factor, rounded up, keeping the front: three names at 0.4
        // leave two.
        string[] Cut(string[] names, bool keep) => keep ? names[..(int)Math.Ceiling(names.Length * factor)] : [];

        // For the disclosure fixture without subfolders, 128 PDFs scale to 51 and 2 other files to
        // 1; a type that passes the filter keeps at least one file.
        var byType = c.ByType.Where(t => Keep(t.Type)).Select(t => (t.Type, Count: Scaled(t.Count, factor))).Where(t => t.Count > 0).ToArray();
        var alreadyInLibrary = Scaled(c.AlreadyInLibrary, factor);

        // Unsupported names survive only if images or other files are kept, and password-protected
        // ones only if PDFs are. The full disclosure tally gives a Total of 221 - 7 = 214.
        return new(
            byType,
            Cut(c.Unsupported, Keep(FileType.Image) || Keep(FileType.Other)),
            Cut(c.PasswordProtected, Keep(FileType.Pdf)),
            Math.Max(0, byType.Sum(t => t.Count) - alreadyInLibrary),
            alreadyInLibrary);
    }

    /// <summary>
    /// Rounds half up and never lets a positive count fall to zero: 2 × 0.15 = 0.3 still gives 1.
    /// </summary>
    private static int Scaled(int n, double f) => n <= 0 ? 0 : Math.Max(1, (int)Math.Floor(n * f + 0.5));

    /// <summary>
    /// Other files get no extension.
    /// </summary>
    private static readonly Dictionary<FileType, string> Extensions = new()
    {
        [FileType.Pdf] = ".pdf",
        [FileType.Word] = ".docx",
        [FileType.Spreadsheet] = ".xlsx",
        [FileType.Presentation] = ".pptx",
        [FileType.Email] = ".msg",
        [FileType.Image] = ".jpg",
        [FileType.Other] = ""
    };

    private static readonly Dictionary<FileType, string[]> Titles = new()
    {
        [FileType.Pdf] = ["Bank statement", "Invoice", "Letter", "Contract", "Report"],
        [FileType.Word] = ["Attendance note", "Draft letter", "Memo"],
        [FileType.Spreadsheet] = ["Schedule of loss", "Payments ledger"],
        [FileType.Presentation] = ["Presentation"],
        [FileType.Email] = ["Email"],
        [FileType.Image] = ["Photograph"],
        [FileType.Other] = ["File"]
    };

    public SourcePreviewDto Preview(NewSourceDto source)
    {
        var b = Breakdown(source);
        // Compares the raw fixture sum with the scaled, filtered sum, so it also counts what
        // scaling removed: disclosure without subfolders gives 221 - 88 = 133.
        var listed = Lookup(source).ByType.Sum(t => t.Count);
        var kept = b.ByType.Sum(t => t.Count);

        // Unsupported files sit inside the breakdown total but are taken off the previewed total.
        return new()
        {
            Total = Math.Max(0, b.Total - b.Unsupported.Length),
            ByType = [.. b.ByType.Select(t => new SourcePreviewByTypeDto { Type = t.Type, Count = t.Count })],
            Unsupported = [.. b.Unsupported.Select(n => new SourcePreviewUnsupportedDto { Name = n })],
            PasswordProtected = [.. b.PasswordProtected.Select(n => new SourcePreviewPasswordProtectedDto { Name = n })],
            AlreadyInLibrary = b.AlreadyInLibrary,
            FilteredOut = listed - kept
        };
    }

    /// <summary>
    /// References use the listing position, so a workspace file at index 3 gets the id
    /// WorkspaceId!3; any other source kind throws.
    /// </summary>
    private static SourceRef RefFor(NewSourceDto source, string name, int i) => source switch
    {
        NewSourceFolderDto f => new SourceRefLocal { Path = f.Path + '\\' + name },

        // Uploaded files keep their own reference; a name past the end stands as a local path.
        NewSourceFilesDto f => i < f.Files.Count ? f.Files[i].Ref : new SourceRefLocal { Path = name },

        NewSourceDmsWorkspaceDto w => new SourceRefDms { System = w.System, Id = $"{w.WorkspaceId}!{i}" },
        _ => throw new ArgumentOutOfRangeException(nameof(source))
    };
}
