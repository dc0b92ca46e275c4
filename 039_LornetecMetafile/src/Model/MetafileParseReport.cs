/*
 * Collects parse problems and the final outcome: each issue bumps the counters, but only the first
 * maxRetained become stored ParseIssue entries. Fail records why and where parsing stopped.
 */
using System.Collections.Generic;
using Lornetec.Metafile.Emf;
using Lornetec.Metafile.EmfPlus;
using Lornetec.Metafile.Wmf;

namespace Lornetec.Metafile.Model;

internal sealed class MetafileParseReport
{
    private readonly int _maxRetained;
    /// <summary>
    /// Created on the first retained issue; while it stays null, Issues returns an empty array.
    /// </summary>
    private List<ParseIssue>? _issues;

    public MetafileParseReport(int maxRetained) => _maxRetained = maxRetained;

    public ParseOutcome Outcome { get; internal set; }
    public string? StopReason { get; internal set; }
    public int StopOffset { get; internal set; }

    public bool IsComplete => Outcome == ParseOutcome.Complete;
    public int IssueCount { get; private set; }
    public int MalformedRecords { get; private set; }
    public int UnknownRecords { get; private set; }
    public IReadOnlyList<ParseIssue> Issues => _issues ?? (IReadOnlyList<ParseIssue>)System.Array.Empty<ParseIssue>();

    internal void Add(IssueKind kind, RecordFamily family, uint type, int offset, string detail)
    {
        // Counters advance even past the cap, so IssueCount can exceed Issues.Count; with
        // maxRetained 0 nothing is stored.
        IssueCount++;
        switch (kind)
        {
            case IssueKind.MalformedRecord: MalformedRecords++; break;
            case IssueKind.UnknownRecord: UnknownRecords++; break;
        }
        if ((_issues?.Count ?? 0) < _maxRetained)
            (_issues ??= new()).Add(new ParseIssue(kind, family, type, offset, detail));
    }

    internal void AddUnknown(RecordFamily family, uint type, int offset)
    {
        // allocate the detail text only while it fits the retention cap
        var detail = (_issues?.Count ?? 0) < _maxRetained
            ? family switch
            {
                RecordFamily.Emf => EmfRecordTypes.Name(type),
                RecordFamily.EmfPlus => EmfPlusRecordTypes.Name((ushort)type),
                _ => WmfRecordTypes.Name((ushort)type),
            }
            : string.Empty;
        // Past the cap the empty detail is dropped, because Add rechecks the same count.
        Add(IssueKind.UnknownRecord, family, type, offset, detail);
    }

    /// <summary>
    /// Overwrites any earlier values, so the last call wins.
    /// </summary>
    internal void Fail(ParseOutcome outcome, string reason, int offset)
    {
        Outcome = outcome; StopReason = reason; StopOffset = offset;
    }
}
