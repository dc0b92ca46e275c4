namespace Lornetec.HttpListener.CompareTool.Services.V2;

/// <summary>
/// Represents one side of the comparison - either a token (DMS document) or a path (local file).
/// </summary>
public class ComparisonSideInput
{
    /// <summary>
    /// DMS document token.
    /// </summary>
    public string? Token { get; set; }

    /// <summary>
    /// Raw file path.
    /// </summary>
    public string? Path { get; set; }

    /// <summary>
    /// Password for protected documents.
    /// </summary>
    public string? Password { get; set; }

    /// <summary>
    /// Selection metadata.
    /// </summary>
    public SelectionMetadataDto? Selection { get; set; }

    /// <summary>
    /// Returns true if this side has a valid input (token or path).
    /// </summary>
    public bool HasInput => !string.IsNullOrEmpty(Token) || !string.IsNullOrEmpty(Path);
}
