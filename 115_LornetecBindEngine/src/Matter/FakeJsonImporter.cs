using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Matter.Schema;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Matter;

/// <summary>
/// Imports demo ("fake JSON") documents. A <c>bind-fake-json</c> document is a
/// <see cref="MatterDump"/>-style wrapper with the <EM>matter</EM> as its content instead of
/// a dump. It is loaded the way a dump is loaded: into a fresh session (empty op-log), the
/// document folded in as one fork. The matter without its operations is the base, and its
/// operations are the proposals on top. Operation and batch identities are reused as they stand.
/// </summary>
public static class FakeJsonImporter
{
    /// <summary>The <see cref="MatterDump.Format"/> of a fake-JSON document.</summary>
    public const string FakeFormat = "bind-fake-json";

    /// <summary>
    /// Opens an empty session at <paramref name="store"/> for the matter of
    /// <paramref name="json"/>'s document and loads the document through it on the
    /// session's engine queue. The caller disposes the returned session. If loading
    /// fails, the session is disposed here.
    /// </summary>
    /// <exception cref="BindQueryException">Code <c>unreadableFile</c> when the body
    /// is no readable fake-JSON wrapper.</exception>
    public static async System.Threading.Tasks.Task<MatterSession> BootAsync(MatterStore store, string json)
    {
        MatterDump document = Parse(json);
        MatterSession session = store.CreateEmpty(document.Matter.Id);
        try
        {
            // The load runs on the session's queue, so it finishes before any work queued after
            // it, and it cannot be cancelled.
            await session.RunAsync(_ => { DumpLoad.Load(session, document); return 0; }, CancellationToken.None).ConfigureAwait(false);
            return session;
        }
        catch
        {
            // The caller never receives the session when loading fails, so it has to be closed
            // here before the exception is rethrown.
            await session.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// Whether <paramref name="json"/> is a fake-JSON document, judged by the
    /// wrapper's format tag.
    /// </summary>
    public static bool IsFakeSaved(string json)
    {
        try
        {
            return JsonNode.Parse(json) is JsonObject root
                && root["format"] is JsonValue format
                && format.TryGetValue<string>(out string? name)
                && name == FakeFormat;
        }
        catch (JsonException)
        {
            return false;
        }
    }

    /// <summary>
    /// Decodes a <c>bind-dump</c> document or a fake-JSON document (both version 1) with
    /// <see cref="BindJson.Options"/>. A fake-JSON document's matter is folded into a dump
    /// by <see cref="FoldFork"/>. The result must name a valid matter id, a base with the
    /// same id and a positive revision.
    /// </summary>
    /// <exception cref="BindQueryException">Code <c>unreadableFile</c> when the body
    /// is no readable fake-JSON wrapper.</exception>
    public static MatterDump Parse(string json)
    {
        try
        {
            if (JsonNode.Parse(json) is JsonObject root
                && root["format"] is JsonValue format
                && format.TryGetValue<string>(out string? name)
                && root["version"] is JsonValue version
                && version.TryGetValue<int>(out int ver))
            {
                MatterDump? dump;
                if (name == "bind-dump" && ver == 1)
                    dump = JsonSerializer.Deserialize<MatterDump>(root, BindJson.Options);
                else if (name == FakeFormat && ver == 1)
                    dump = root["matter"] is JsonNode m && JsonSerializer.Deserialize<Types.Matter>(m, BindJson.Options) is { } matter ? FoldFork(matter) : null;
                else
                    dump = null;
                // Both formats must pass this check, so a folded fake-JSON dump is held to the
                // same id and revision rules.
                if (dump is not null
                    && MatterSchema.IsMatterId(dump.Matter.Id)
                    && dump.Base.Id == dump.Matter.Id
                    && dump.Revision > 0)
                    return dump;
            }
        }
        catch (JsonException) { }
        // Every rejection, including malformed JSON, surfaces as this one code.
        throw new BindQueryException("unreadableFile", null);
    }

    /// <summary>
    /// Folds a fake-JSON matter into a <see cref="MatterDump"/> of revision 1. Operation
    /// groups lose their history. History records without a transaction id are numbered
    /// after the highest existing one, in order of their timestamp, then operation, then
    /// record position. The base is the matter without operations, marks or records, and
    /// the operations found pending are listed as baked.
    /// </summary>
    private static MatterDump FoldFork(Types.Matter incoming)
    {
        // Group history is cleared first, so group records never take part in numbering.
        List<Operation> ops = [.. incoming.Operations.Select(o => o is OperationGroup ? o with { History = [] } : o)];
        // Max over int? skips nulls and gives null when no record has a TxId, so numbering then
        // starts at 1.
        int lastRun = ops.SelectMany(o => o.History).Max(h => h.TxId) ?? 0;
        // History records without a TxId are sorted by ordinal timestamp, then operation index,
        // then record index, and numbered on from the highest existing TxId. With a highest TxId
        // of 7 and three unnumbered records, they get 8, 9 and 10.
        Dictionary<(int Op, int Mate), int> requestId = ops.SelectMany((o, i) => o.History.Select((h, j) => (h.At, Op: i, Mate: j)))
            .Where(r => ops[r.Op].History[r.Mate].TxId is null)
            .OrderBy(r => r.At, System.StringComparer.Ordinal).ThenBy(r => r.Op).ThenBy(r => r.Mate)
            .Select((r, n) => (r.Op, r.Mate, Run: lastRun + n + 1)).ToDictionary(r => (r.Op, r.Mate), r => r.Run);
        // The (operation, record) keys are positions in ops, which keeps the same order here, so
        // each key finds its record.
        List<Operation> incMajors = [.. ops.Select((o, i) => o with
        {
            History = [.. o.History.Select((h, j) => requestId.TryGetValue((i, j), out int run) ? h with { TxId = run } : h)],
        })];
        return new MatterDump
        {
            Format = "bind-dump", Version = 1, Revision = 1,
            Matter = incoming with { Operations = incMajors },
            Base = incoming with { Operations = [], Marks = [], Records = [] },
            Baked = [.. incMajors.Where(o => OperationStates.Of(o, incMajors) == OperationState.Pending).Select(o => o.Id)],
        };
    }
}
