namespace Lornetec.HttpListener.CompareTool.Models;

/// <summary>
/// Response after loading external file selections.
/// </summary>
public record ExternalSelectResponse
{
    /// <summary>
    /// Whether the files were loaded successfully.
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// Status message describing the result.
    /// </summary>
    public string Message { get; init; } = default!;

    /// <summary>
    /// Information about the loaded files.
    /// </summary>
    public LoadedFiles? Loaded { get; init; }
}

/// <summary>
/// Details about the files that were loaded.
/// </summary>
public record LoadedFiles
{
    /// <summary>
    /// Path to the older (original) file.
    /// </summary>
    public string OlderFile { get; init; } = default!;

    /// <summary>
    /// Path to the newer (modified) file.
    /// </summary>
    public string NewerFile { get; init; } = default!;
}
