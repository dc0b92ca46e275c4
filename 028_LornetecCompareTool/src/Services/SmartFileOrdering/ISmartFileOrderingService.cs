using System.Collections.Generic;

using Lornetec.Dms.InputFile;

namespace Lornetec.CompareTool.Services.SmartFileOrdering;

/// <summary>
/// Result of smart file ordering identifying the original and modified files.
/// </summary>
/// <param name="Original">The file identified as the original (older version).</param>
/// <param name="Modified">The file identified as the modified (newer version).</param>
/// <param name="VersionInferred">Human-readable description of how versions were inferred (e.g., "v1 → v2").</param>
/// <param name="VersionDetails">Detailed explanation of version parsing for tooltip display.</param>
public record SmartOrderingResult(
    IInputFile Original,
    IInputFile Modified,
    string VersionInferred,
    string VersionDetails);

/// <summary>
/// Service for ordering exactly two files.
/// Determines which file is the "original" (older) and which is the "modified" (newer).
/// </summary>
public interface ISmartFileOrderingService
{
    /// <summary>
    /// Orders two input files such that the first is the original and the second is the modified version.
    /// </summary>
    /// <param name="files">List of input files to order.</param>
    /// <returns>Ordering result with original, modified, and versionInferred description.</returns>
    SmartOrderingResult OrderFiles(IList<IInputFile> files);

    /// <summary>
    /// Whether smart file ordering is enabled.
    /// </summary>
    bool IsEnabled { get; }
}
