/*
 * Stores operation rows, which are found by id, scope, group or state. It also keeps appended
 * history, read whole, per operation or per transaction. Transactions are opened by BeginTx or
 * written by PutTx, and matter records are appended.
 */
namespace Lornetec.Bind.Engine.Matter;

public interface IOpLog
{
    IReadOnlyList<OpRow> Ops();
    IReadOnlyList<OpRow> OpsInScope(string scope, string scopeKey);
    IReadOnlyList<OpRow> OpsInGroup(string groupId);
    IReadOnlyList<OpRow> OpsInState(string state);
    OpRow? Op(string id);
    long NextSeq();
    void PutOp(OpRow op);
    void RemoveOp(string id);
    void PutOpState(string id, string state);
    IReadOnlyList<HistoryRow> History();
    IReadOnlyList<HistoryRow> HistoryOf(string opId);
    IReadOnlyList<HistoryRow> HistoryInTx(long txId);
    void AppendHistory(HistoryRow record);
    long BeginTx(string kind, string at);
    void PutTx(long id, string kind, string at);
    IReadOnlyList<MatterRecordRow> MatterRecords();
    void AppendMatterRecord(MatterRecordRow record);
}
