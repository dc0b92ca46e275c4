using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Undo the reviewer's most recent change.
/// </summary>
public sealed record TransitionUndoDto : TransitionDto;
