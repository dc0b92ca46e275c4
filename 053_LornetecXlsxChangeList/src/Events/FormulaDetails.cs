using System;
using System.Runtime.CompilerServices;

namespace Lornetec.Xlsx.ChangeList.Events;

/// <summary>
/// Describes a change to a formula.
/// Caller of this class must ensure that at least one of the values is non-null (<see cref="String.Empty"/> is allowed).
/// </summary>
public sealed record FormulaDetails(string? Original, string? Modified);
