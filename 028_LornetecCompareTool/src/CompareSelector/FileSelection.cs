using System.Collections.Generic;
using System.Linq;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// Represents a selection of files.
/// </summary>
public interface IFileSelection
{
}

/// <summary>
/// Represents a file selection of a single specific pair of files.
/// </summary>
/// <param name="Left">If selected, the left side of the comparison.</param>
/// <param name="Right">If selected, the right side of the comparison.</param>
public record FilePairInput(IInputFile? Left, IInputFile? Right) : IFileSelection
{
    /// <summary>
    /// If true, only one of <see cref="Left"/> and <see cref="Right"/> is not-null.
    /// </summary>
    public bool IsSingle => Left is null != Right is null;
    
    /// <summary>
    /// If <see cref="IsSingle"/>, return the selected <see cref="IInputFile"/> from either side.
    /// </summary>
    /// <returns>Not-null, if <see cref="IsSingle"/>, otherwise an exception.</returns>
    public IInputFile AsSingle() => (Left ?? Right).AssertNotNull();

    /// <summary>
    /// Convert a single <see cref="IInputFile"/> to an <see cref="FilePairInput"/>.
    /// </summary>
    /// <param name="inputFile">Not-null.</param>
    /// <param name="side">Side to place.</param>
    /// <returns>Not-null.</returns>
    public static FilePairInput FromSide(IInputFile inputFile, Side side) =>
        new (
            Left: side == Side.Left ? inputFile : null,
            Right: side == Side.Right ? inputFile : null
        );
}

/// <summary>
/// Represents a file selection of some number of dropped files, usually more than 2.
/// </summary>
public record MultipleFilesInput(List<IInputFile> Files) : IFileSelection;

public static class FileSelectionExtensions
{
    public static IFileSelection AsSelection(this IEnumerable<IInputFile?> files, bool withExplicitPair)
    {
        // Null entries are dropped before counting, so [a, null, b] counts as two files.
        var list = files.WhereNotNull().ToList();
        // Only exactly two files with an explicit pair become a pair; one, three, or two without
        // the flag become a multi-file selection, even an empty list.
        return list.Count switch
        {
            var count when count == 2 && withExplicitPair => new FilePairInput(list[0], list[1]),
            _ => new MultipleFilesInput(list),
        };
    }
}
