/*
 * Resolves operation kinds by their Name through an ordinal dictionary built once, when the type
 * initialises. It also exposes two fixed name sets that classify kinds as page-targeted or
 * redaction-producing. Find returns null for an unknown name instead of throwing. The two sets are
 * written as literals and are not derived from the dictionary, so nothing here checks that their
 * names match registered kinds.
 */
namespace Lornetec.Bind.Engine.Operations;

/// <summary>
/// Resolves operation kinds by stable name. Name → kind is a closed static map.
/// </summary>
internal static partial class OperationRegistry
{
    /// <summary>
    /// ToDictionary throws ArgumentException if two kinds report the same Name, which would fail
    /// type initialisation, so each Name must be unique. With StringComparer.Ordinal the lookup is
    /// case-sensitive: "Rotate" would not find "rotate".
    /// </summary>
    private static readonly Dictionary<string, IOperationKind> Kinds = new IOperationKind[]
    {
        new Kinds.AddEntries(), new Kinds.MoveEntry(), new Kinds.RemoveNode(), new Kinds.SetEntryState(),
        new Kinds.SetPageSelection(), new Kinds.SetTitleOverride(), new Kinds.SetEntryNote(),
        new Kinds.AddSection(), new Kinds.SplitSection(), new Kinds.Many(), new Kinds.SetSectionTitle(),
        new Kinds.SetSectionParty(), new Kinds.SetEntryParty(), new Kinds.AddPlaceholder(), new Kinds.FillPlaceholder(),
        new Kinds.RenameBundle(), new Kinds.AddVersionEntry(), new Kinds.SetEntryVersion(), new Kinds.SortSection(),
        new Kinds.SetAudience(), new Kinds.SetRulePack(), new Kinds.CustomiseRulePack(), new Kinds.SetBundleDetails(),
        new Kinds.StartRevision(), new Kinds.DiscardRevision(), new Kinds.Archive(), new Kinds.Restore(),
        new Kinds.SetDocumentDetails(), new Kinds.AdoptVersion(), new Kinds.Relink(), new Kinds.Unlock(),
        new Kinds.RemoveFromLibrary(), new Kinds.CreateBundle(), new Kinds.DuplicateBundle(),
        new Kinds.Rotate(), new Kinds.RedactRects(), new Kinds.RedactPage(), new Kinds.RedactImage(), new Kinds.RedactObject(),
        new Kinds.SetReason(), new Kinds.SetRedactionSet(), new Kinds.SetMarkRects(), new Kinds.Link(),
        new Kinds.CreateRedactionSet(), new Kinds.CreateAudience(), new Kinds.UpdateAudienceList(),
        new Kinds.AddMatterTerms(), new Kinds.RemoveMatterTerm(), new Kinds.SetMatterDetails(),
        new Kinds.AddSource(), new Kinds.SourceChangeNewDocument(), new SourceVerified(),
    }.ToDictionary(k => k.Name, StringComparer.Ordinal);

    /// <summary>Page-targeted kinds.</summary>
    public static readonly IReadOnlySet<string> PageKinds = new HashSet<string>
    {
        "rotate", "keepOriginalSize", "redactRects", "redactImage", "redactPage", "redactPageAsImage",
        "setReason", "setRedactionSet", "setMarkRects", "link",
    };

    /// <summary>
    /// Kinds that produce redaction-profile content (registry category).
    /// </summary>
    public static readonly IReadOnlySet<string> RedactionKinds = new HashSet<string>
    {
        "redactRects", "redactImage", "redactPage", "redactObject",
    };

    /// <summary>
    /// GetValueOrDefault yields null for an unregistered name, so callers must handle a null
    /// result. A null argument throws ArgumentNullException rather than returning null.
    /// </summary>
    public static IOperationKind? Find(string kind) => Kinds.GetValueOrDefault(kind);

    /// <summary>
    /// Returns the dictionary's own key collection, exposed as read-only, rather than a copy.
    /// </summary>
    public static IReadOnlyCollection<string> Names => Kinds.Keys;
}
