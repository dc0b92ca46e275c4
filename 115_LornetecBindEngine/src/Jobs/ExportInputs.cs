using Lornetec.Bind.Engine.Views;
using static Lornetec.Bind.Engine.Views.ExportViews;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>Everything <see cref="ExportJobRunner"/> needs to run one export job: the identity, the request,
/// the resolved bundle, the rendered files, the destination partition, the registered context that drives the
/// draft inserts, and the <see cref="ExportSource"/> — how the export sources its files and actuals.</summary>
/// <param name="Retry">the <em>proposal</em> retry key (<see cref="Lornetec.Bind.Agents.Replan.AgentLoop.PreparedReplanKey"/>).</param>
internal sealed record ExportInputs(
    string JobId,
    ExportRequestDto Request,
    string BundleId,
    IReadOnlyList<ExportFile> Files,
    string AudienceId,
    string Destination,
    IReadOnlyList<RecipientDto> Recipients,
    IReadOnlyDictionary<string, object?> Params,
    MatterRecordInputs DraftInputs,
    ExportSource Source,
    Func<GenerateOptions, ExportSource> Select,
    Func<string> Retry)
{
    /// <summary>
    /// Null unless an initializer sets it.
    /// </summary>
    public string? AuditReport { get; init; }

    /// <summary>
    /// Defaults to an empty list, so a job with no acknowledged validation issues can be created
    /// without setting this.
    /// </summary>
    public IReadOnlyList<ValidationIssueDto> Acknowledged { get; init; } = Array.Empty<ValidationIssueDto>();

    /// <summary>
    /// Defaults to an empty string rather than null when no subject is set.
    /// </summary>
    public string Subject { get; init; } = "";
}
