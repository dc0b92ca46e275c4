using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Withdraw a pending redaction from the reviewer's queue.
/// </summary>
public sealed record TransitionWithdrawDto : TransitionDto;
