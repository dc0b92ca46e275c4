using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Reconsider a pending redaction that the reviewer previously queued.
/// </summary>
public sealed record TransitionReconsiderDto : TransitionDto;
