using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Repeat the reviewer's most recent change.
/// </summary>
public sealed record TransitionRepeatDto : TransitionDto;
