using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

/// <summary>
/// The library answers of the public query surface — the library page and one document's detail
/// with its page operations and version history. Each is mapped from the matter's projection maps
/// into the published reads.
///
/// Every answer is a snapshot taken against one matter revision. Nothing is appended or written here.
/// </summary>
internal static class LibraryViews
{
    /// <summary>
    /// The library of one matter: a paged list of its documents. <paramref name="preparation"/> asks
    /// for a document's current compare preparation, if any.
    /// </summary>
    public static Page<LibraryDocumentDto> List(ViewMatter m, LibraryQueryDto q, Func<string, int, PrepareChangedEvent?>? preparation = null)
    {
        // Every document is mapped before paging, and the cursor is null, so this always returns
        // the first page of at most q.Limit documents.
        var documents = m.Library.Select(d => Library(m, d, preparation)).ToList();
        return Paging.Page(documents, null, q.Limit, m.Revision);
    }

    /// <summary>
    /// One library document: its format and adopted version, every source version it has, and
    /// every bundle entry that holds it. The applied page rotations recorded against it are
    /// surfaced as the document's page operations.
    /// </summary>
    public static DocumentDetailDto Detail(ViewMatter m, string documentId, Func<string, int, PrepareChangedEvent?>? preparation = null)
    {
        // An unknown id fails as notFound, with the requested id in the error details.
        var d = m.Doc(documentId) ?? throw new BindQueryException("notFound", new Dictionary<string, object?> { ["documentId"] = documentId });
        var documents = Library(m, d, preparation);
        return new DocumentDetailDto
        {
            DocumentId = documents.DocumentId,
            Title = documents.Title,
            Date = documents.Date,
            SourceId = documents.SourceId,
            SourceName = documents.SourceName,
            FileType = documents.FileType,
            AdoptedVersion = documents.AdoptedVersion,
            PageCount = documents.PageCount,
            NewerVersion = documents.NewerVersion,
            MissingAtSource = documents.MissingAtSource,
            Bundles = documents.Bundles,
            Preparation = documents.Preparation,
            Revision = m.Revision,
            Ref = d.Source,
            Versions = d.Versions.Select(v => new DocumentDetailVersionDto { SourceVersion = v.Version, Sha256 = v.Sha256, Adopted = v.Version == d.AdoptedVersion, PageCount = v.PageCount }).ToList(),
            PageOps = PageOps(m, documentId),
            // Every entry of the bundles that hold this document, each at the version its bundle holds.
            Entries = m.Bundles.SelectMany(b => b.Entries.Where(e => e.DocumentId == documentId).Select(e => new DocumentDetailEntryDto
            {
                BundleId = b.Id,
                EntryId = e.Id,
                SourceVersion = m.VersionOf(e) ?? d.AdoptedVersion,
                Pinned = e.Pinned == true,
            })).ToList(),
        };
    }

    private static LibraryDocumentDto Library(ViewMatter m, LibraryDocument d, Func<string, int, PrepareChangedEvent?>? preparation)
    {
        // Preparation is asked only for the adopted version; without a callback no document
        // reports one.
        var prepared = preparation?.Invoke(d.Id, d.AdoptedVersion);
        var bundles = m.Bundles.Where(b => b.Entries.Any(e => e.DocumentId == d.Id)).ToList();
        // A document without source versions reports no newer version.
        var newest = d.Versions.Select(v => v.Version).DefaultIfEmpty(int.MinValue).Max();
        // For example, versions 1 and 3 with version 2 adopted report 3 as the newer version.
        return new LibraryDocumentDto
        {
            DocumentId = d.Id,
            Title = d.Title,
            Date = d.Date,
            SourceId = d.SourceId,
            SourceName = m.SourceName(d.SourceId),
            FileType = FormatOf(d),
            AdoptedVersion = d.AdoptedVersion,
            PageCount = d.PageCount,
            NewerVersion = newest > d.AdoptedVersion ? newest : null,
            MissingAtSource = d.MissingAtSource,
            Bundles = bundles.Select(b => new LibraryDocumentBundleDto
            {
                BundleId = b.Id,
                Name = b.Name,
                Pinned = b.Entries.Where(e => e.DocumentId == d.Id).All(e => e.Pinned == true),
            }).ToList(),
            Preparation = PreparationOf(prepared),
        };
    }

    internal static DocumentPreparationDto? PreparationOf(PrepareChangedEvent? prepared) =>
        prepared is null
            ? null
            : new DocumentPreparationDto
            {
                DocumentId = prepared.DocumentId,
                SourceVersion = prepared.SourceVersion,
                State = prepared.State,
                Stage = prepared.Stage,
                Reason = prepared.Reason,
                Page = prepared.Page,
                Retryable = prepared.Retryable,
                Warnings = prepared.Warnings,
                Progress = prepared.Progress,
            };

    /// <summary>The document's file kind: the adopted version's format wins; else the local source path's extension.</summary>
    private static FileType FormatOf(LibraryDocument d)
    {
        // The adopted version may be absent from Versions; then the format falls back to the local
        // path.
        var adopted = d.Versions.FirstOrDefault(v => v.Version == d.AdoptedVersion);
        if (!string.IsNullOrEmpty(adopted?.Format))
            return Jobs.SourceFiles.TypeOf("." + adopted!.Format!);
        // A non-local source with no adopted format cannot be typed.
        if (d.Source is not SourceRefLocal l)
            return FileType.Unknown;
        return Jobs.SourceFiles.TypeOf(l.Path);
    }

    /// <summary>
    /// A document's applied page rotations, collapsed to one entry per source version and page:
    /// a rotation recorded twice adds up, and one no longer applied leaves nothing.
    /// </summary>
    private static IReadOnlyList<DocumentDetailPageOpDto> PageOps(ViewMatter m, string documentId)
    {
        var byPage = new Dictionary<string, DocumentDetailPageOpDto>(StringComparer.Ordinal);
        // Keeps the pages in the order their first rotation was recorded, since the dictionary
        // gives no order.
        var order = new List<string>();
        foreach (var o in m.Ops)
        {
            // Only applied page rotations of this document count; other kinds and scopes, undone
            // ones and other documents are skipped.
            if (o.DocumentId != documentId || o.Scope != OperationScope.Page || o.Kind != "rotate" || m.State(o) != OperationState.Applied)
                continue;
            // For example, version 2, page 5 keys as "2#5"; a null version or page keys apart from
            // an explicit 1 even though both show as 1.
            var key = $"{o.SourceVersion}#{o.Page}";
            if (!byPage.TryGetValue(key, out var current))
            {
                current = new DocumentDetailPageOpDto { SourceVersion = o.SourceVersion ?? 1, Page = o.Page ?? 1 };
                order.Add(key);
            }
            // Rotations add modulo 360: 90, 90 and 270 give 450, stored as 90.
            byPage[key] = current with { Rotation = ((current.Rotation ?? 0) + (int)o.Payload!["degrees"]) % 360 };
        }
        return order.Select(k => byPage[k]).ToList();
    }
}

/// <summary>The undo question of a session that keeps no journal: it can never undo or redo.</summary>
public sealed class NoUndo : IUndoQuery
{
    /// <summary>
    /// A single shared instance serves every session; For ignores its argument.
    /// </summary>
    public static readonly NoUndo Instance = new();
    public static IUndoQuery For(IMatterSession session) => Instance;
    public bool CanUndo(string operationId) => false;
    public bool CanRedo(string operationId) => false;
    public IReadOnlyList<string> Created(string operationId) => Array.Empty<string>();
}
