using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Discard the panel's staged Sources array.
/// </summary>
public sealed record TransitionDiscardDto : TransitionDto;
