using System.Linq;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;

using System.Collections.Generic;

namespace Lornetec.Bind.Engine.Jobs
{

/// <param name="Files">The files the intake holds.</param>
/// <param name="FilteredOut">How many files were left out of the listing.</param>
public sealed record IntakeListing(
    IReadOnlyList<IntakeFile> Files,
    int FilteredOut)
{
    /// <summary>
    /// Intake files also held in the library. Empty unless set.
    /// </summary>
    public IReadOnlyList<string> AlreadyInLibrary { get; init; } = System.Array.Empty<string>();

    /// <summary>
    /// Splits the listing into a copy holding only the files that convert,
    /// and the names of the files that do not.
    /// </summary>
    public (IntakeListing Listing, IReadOnlyList<string> Missing) Convertible()
    {
        // The copy keeps FilteredOut and AlreadyInLibrary; only Files changes, so the dropped
        // files are not added to FilteredOut.
        var present = new IntakeListing(this)
        {
            Files = [.. Files.Where(f => SourceFiles.Converts(f.Name))],
        };
        // Same test negated, so each file lands on exactly one side, in listing order.
        IReadOnlyList<string> missing =
        [
            .. Files.Where(f => !SourceFiles.Converts(f.Name))
                .Select(f => f.Name),
        ];
        return (present, missing);
    }
}
}
