using System.Collections.Generic;

namespace Lornetec.Docx.Compare.LayoutAgnostic.Runners;

/// <summary>
/// The runner plan: the per-section runner plans and the runner inserts.
/// </summary>
internal sealed record RunnerPlan(IReadOnlyList<SectionRunnerPlan> Sections, IReadOnlyList<RunnerInsert> Inserts);
