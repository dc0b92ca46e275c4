using System.Collections.Generic;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.FileGeneration;

/// <summary>
///     The metadata for a comparison.
/// </summary>
public record ComparisonMetadata
{
    /// <summary>
    ///     Gets the comparison ID.
    /// </summary>
    public ComparisonId ComparisonId { get; init; }

    /// <summary>
    ///     Gets the original file's base name (i.e. no directory).
    /// </summary>
    public FileName OriginalFileName { get; init; }

    /// <summary>
    ///     Gets the revised file's base name (i.e. no directory).
    /// </summary>
    public FileName RevisedFileName { get; init; }

    /// <summary>
    ///     Gets the original file's display name.
    /// </summary>
    public FileName OriginalDisplayName { get; init; }

    /// <summary>
    ///     Gets the revised file's display name.
    /// </summary>
    public FileName RevisedDisplayName { get; init; }

    /// <summary>
    ///     Gets whether the input files are available.
    /// </summary>
    public bool HasInputFiles { get; init; } = true;

    /// <summary>
    ///     Gets the theme to use, if any.
    /// </summary>
    public string Theme { get; init; } = "Blue";

    /// <summary>
    ///     Gets the redline settings, if any.
    /// </summary>
    public RedlineSettings? RedlineSettings { get; init; }

    /// <summary>
    ///     Gets the list of pages that have changes.
    /// </summary>
    public IReadOnlyList<int>? ChangedPagesList { get; init; }
}
