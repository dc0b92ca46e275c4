using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations;

/// <summary>A guided source check's outcome.</summary>
internal sealed record SourceCheckResult(SourceCheck Check, string Actor, IReadOnlyList<SourceFinding> Findings);
