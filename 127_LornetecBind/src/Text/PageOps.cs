using System.Collections.Generic;

namespace Lornetec.Bind.Text;

/// <summary>
/// A plan for page-level operations on a document.
/// </summary>
public sealed record PageOpsPlan(IReadOnlyList<PageRotation> Rotations)
{
    /// <summary>Pages to rotate by a given angle.</summary>
    public IReadOnlyList<PageRotation> Rotations { get; init; } = Rotations;
}

/// <summary>
/// A rotation operation: rotate a specific page by a given number of degrees.
/// </summary>
public readonly record struct PageRotation(int Page, int Degrees);
