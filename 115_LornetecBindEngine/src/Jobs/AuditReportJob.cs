using System.Linq;
using Lornetec.Bind.Engine;
using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>
/// The "save the compliance report as a document" job — a session-bound handler for
/// <c>audit.saveReport</c> that renders the output's structured audit (the same `audit.get`)
/// as text and starts a running job that saves the report and records it on the output's
/// history, completing with the job id.
/// </summary>
internal static partial class AuditReportJob
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(AuditReportJob));

    /// <summary>Canonical section order and titles for the rendered report.</summary>
    private static readonly IReadOnlyDictionary<AuditSection, string> SectionTitles =
        new Dictionary<AuditSection, string>
        {
            [AuditSection.Manifest] = "Manifest",
            [AuditSection.Sources] = "Sources",
            [AuditSection.Redactions] = "Redactions",
            [AuditSection.Verification] = "Verification",
            [AuditSection.TextLayer] = "Text layer",
            [AuditSection.Numbering] = "Numbering",
            [AuditSection.Exports] = "Exports",
            [AuditSection.History] = "History",
        };

    /// <summary>
    /// Binds audit.saveReport to a matter-scoped handler; ops supplies the operation engine for
    /// each session.
    /// </summary>
    public static void Register(BindEngine engine,
        Func<IMatterSession, Operations.OperationEngine> ops)
    {
        engine.Router.HandleInMatter<AuditSaveReportRequest, AuditSaveReportResponse>(
            "audit.saveReport", (s, r, _, ct) =>
            {
                // The report text is rendered during the request, so the job saves the audit as it
                // stood when the request arrived.
                var text = AuditReportJob.Text(
                    ViewHandlers.Read(s, ops, out _).Let(st => AuditView.Get(
                        st,
                        r.Target,
                        ViewHandlers.CriterionLabels(engine.Settings),
                        engine.VerifiesOutput)),
                    r.Sections);
                var jobId = engine.NextJobId();
                // The job needs the concrete session, so any other IMatterSession implementation
                // makes this cast throw.
                var session = (MatterSession)s;
                engine.RunningJobs.Start(session, jobId, null,
                    job => AuditReportJob.Run(engine, session, ops, jobId, r, text, job), null);
                // Replies as soon as the job starts; saving and the history entry happen inside
                // the job.
                return new AuditSaveReportResponse { JobId = jobId };
            });
    }

    /// <summary>Selected sections (or all, when none parse) joined as tidy lines with a
    /// blank between.</summary>
    private static string Text(OutputAuditDto d, IReadOnlyList<string>? ids)
    {
        // ToDictionary throws if the audit lists the same section twice.
        var by = d.Sections.ToDictionary(s => s.Section);
        var order = AuditReportJob.SectionTitles.Keys.ToList();

        // Dedupe — unknown and duplicate ids are ignored.
        IEnumerable<AuditSection> chosen =
            ids is { Count: > 0 } && (ids.Select(s => s.Obj().To<AuditSection?>()).Where(v => v is not null)
                .Select(v => v!.Value).ToArray().Distinct().ToArray() is { Length: > 0 } selected
                ? selected.Where(s => s != AuditSection.Unknown)
                : null) is { } sel
            ? sel
            : order;

        var chosenList = chosen.ToList();
        // Drops sections missing from the audit and those marked NotApplicable.
        var ordered = order
            .Where(s => chosenList.Contains(s))
            .OrderBy(s => chosenList.IndexOf(s))
            .Where(s => by.TryGetValue(s, out var c) && c.State != AuditState.NotApplicable)
            .ToList();

        // An object row becomes "key: value" pairs joined by "; ", skipping null members. For
        // example, {"page":3,"note":null} gives "page: 3". A non-object row is written as JSON,
        // and a null row as an empty line.
        string Line(System.Text.Json.Nodes.JsonNode? row) =>
            row is System.Text.Json.Nodes.JsonObject o
                ? string.Join("; ", o.Where(m => m.Value is not null)
                    .Select(m => $"{m.Key}: {(m.Value is System.Text.Json.Nodes.JsonValue v ? v.ToString() : m.Value!.ToJsonString())}"))
                : row?.ToJsonString() ?? "";
        // A section whose outcome is null, or whose state is Unknown, shows "unknown". A section
        // with no rows is just its title line.
        return string.Join("\n\n", ordered.Select(s => by.TryGetValue(s, out var c)
            ? $"{SectionTitles[s]} — {(c.State == AuditState.Unknown ? "unknown" : c.Outcome ?? "unknown")}"
                + (c.Rows.Count == 0 ? "" : "\n" + string.Join("\n", c.Rows.Select(Line)))
            : $"{SectionTitles[s]} — not applicable"));
    }
}
