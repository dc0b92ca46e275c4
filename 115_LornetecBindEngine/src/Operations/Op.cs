/*
 * Holds one recorded operation in memory and converts it to and from its OpRow storage form. A
 * payload loaded by FromRow stays as JSON text until Payload is first read. If Payload is never
 * read, Row writes that text back unparsed. Until returns a copy trimmed to history up to a
 * transaction.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations;

internal sealed class Op
{
    /// <summary>
    /// These two fields back Payload. At least one must be set before Payload is read, or the
    /// getter throws.
    /// </summary>
    private JsonObject? payload;
    private string? payloadJson;

    public required string Id { get; init; }
    public long Seq { get; set; }
    public required string Scope { get; init; }
    public string? DocumentId { get; init; }
    public int? SourceVersion { get; init; }
    public int? Page { get; init; }
    public string? BundleId { get; init; }
    public required string Kind { get; init; }
    public required JsonObject Payload
    {
        // Parses on the first read and caches the result, because FromRow sets only payloadJson.
        get => payload ??= JsonNode.Parse(payloadJson ?? throw new InvalidOperationException($"op {Id} has no payload"))!.AsObject();
        init => payload = value;
    }
    public string Summary { get; set; } = "";
    public required string Origin { get; init; }
    public string? GroupId { get; init; }
    public JsonNode? Reach { get; init; }
    public string? BatchId { get; set; }
    public string? MarkId { get; set; }
    public string? Note { get; init; }
    public bool Baked { get; init; }
    public List<Rec> History { get; } = [];
    public string[]? Made { get; set; }
    /// <summary>
    /// FromRow sets this to the number of history records it loaded.
    /// </summary>
    public int PersistedRecords { get; set; }

    public OpRow? Persisted { get; set; }

    // ---------------------------------------------------------------- derived

    public bool IsGroup => Kind == "group";
    public ScopeRefDto Chain => OpChains.ChainOf(Scope, BundleId, DocumentId, SourceVersion, Page);
    /// <summary>
    /// Computed once and cached in the backing field. Its inputs are init-only, so the cached key
    /// stays valid.
    /// </summary>
    public string ChainKey => field ??= OpChains.Key(Scope, BundleId, DocumentId, SourceVersion, Page);

    public ViewOp? View { get; set; }

    public bool InFold { get; set; }

    // ---------------------------------------------------------------- sqlite

    public OpRow Row(string state) => new(
        Id, Seq, Scope,
        Lornetec.Bind.Engine.Matter.OpRow.ScopeKeyOf(Scope, DocumentId, SourceVersion, Page, BundleId),
        DocumentId, SourceVersion, Page, BundleId, Kind,
        payload is null ? payloadJson : payload.ToJsonString(SnapshotJson.Options), Summary, Origin, GroupId,
        Reach?.ToJsonString(SnapshotJson.Options), BatchId, MarkId, Note, Baked, state,
        Made is null ? null : JsonSerializer.Serialize(Made, SnapshotJson.Options));

    /// <summary>
    /// Returns a copy holding only history with TxId at most txId, or null when none remains and
    /// the op isn't a group. Persisted, PersistedRecords, View and InFold are not copied, and
    /// reading Payload here forces a parse.
    /// </summary>
    public Op? Until(long txId)
    {
        var history = History.Where(h => h.TxId <= txId).ToList();
        var op=new Op
        {
            Id = Id, Seq = Seq, Scope = Scope, DocumentId = DocumentId, SourceVersion = SourceVersion,
            Page = Page, BundleId = BundleId, Kind = Kind, Payload = Payload,
            Summary = Summary, Origin = Origin, GroupId = GroupId, Reach = Reach,
            BatchId = BatchId, MarkId = MarkId, Note = Note, Baked = Baked, Made = Made,
        };
        op.History.AddRange(history);
        return op.History.Count > 0 || op.IsGroup ? op : null;
    }

    public static Op FromRow(OpRow row, IEnumerable<Lornetec.Bind.Engine.Matter.HistoryRow> history)
    {
        // Payload = null! satisfies the required member. Setting payloadJson afterwards lets the
        // getter parse on demand.
        var op = new Op
        {
            Id = row.Id, Seq = row.Seq, Scope = row.Scope, DocumentId = row.DocumentId,
            SourceVersion = row.SourceVersion, Page = row.Page, BundleId = row.BundleId,
            Kind = row.Kind,
            Payload = null!,
            Summary = row.Summary,
            Origin = row.Origin,
            GroupId = row.GroupId,
            Reach = row.ReachJson is { } r ? JsonNode.Parse(r) : null,
            BatchId = row.BatchId,
            MarkId = row.MarkId,
            Note = row.Note,
            Baked = row.Baked,
        };
        op.Made = row.Made is { } m ? JsonSerializer.Deserialize<string[]>(m) : null;
        op.Persisted = row;
        op.payloadJson = row.PayloadJson;
        // History is ordered by Idx so the list follows the stored record order.
        op.History.AddRange(history.OrderBy(h => h.Idx).Select(Rec.FromRow));
        op.PersistedRecords = op.History.Count;
        return op;
    }
}
