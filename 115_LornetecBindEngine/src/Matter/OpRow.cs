namespace Lornetec.Bind.Engine.Matter;

/// <summary>The op row: one <c>op</c> as a <c>silk.ops</c> row. It holds the columns the slice API reads
/// (<c>scope</c>/<c>scope_key</c>/<c>doc</c>/<c>version</c>/<c>page</c>/<c>bundle_id</c>/<c>kind</c>/<c>payload</c>/<c>origin</c>/<c>bake</c>/<c>state</c>)
/// together with the group, reach, batch, mark and note columns.
/// </summary>
/// <remarks>
/// <para><c>kind</c> is the bare wire string of the op and <c>payload</c> carries the op's arguments verbatim
/// as JSON that this record never interprets.</para>
/// </remarks>
public sealed record OpRow(
    string Id, long Seq, string Scope, string ScopeKey, string? DocumentId, int? SourceVersion, int? Page,
    string? BundleId, string Kind, string PayloadJson, string Summary, string Origin,
    string? GroupId, string? ReachJson, string? BatchId, string? MarkId,
    string? Note, bool Baked, string State, string? Made = null)
{
    /// <summary>The computed <c>silk.ops.scope_key</c>:
    /// page ⇒ "{doc}@{ver}#{page}"; document ⇒ "{doc}"; bundle ⇒ "{bundle}"; anything else ⇒ "".</summary>
    public static string ScopeKeyOf(string scope, string? documentId, int? sourceVersion, int? page, string? bundleId) =>
        scope switch
        {
            "page" => $"{documentId}@{sourceVersion}#{page}",
            "document" => documentId ?? "",
            "bundle" => bundleId ?? "",
            _ => "",
        };
}

/// <summary>One <c>silk.ops_history</c> row: an entry in an op's transition/edit timeline.
/// <c>Json</c> is the opaque transaction JSON.
/// </summary>
public sealed record HistoryRow(string OpId, int Idx, long TxId, string TxKind, string Transition, string Actor, string At, string Json);
