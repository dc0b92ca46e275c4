namespace Lornetec.Docx.Rendering;

/// <summary>
/// Options controlling renderer behavior.
/// </summary>
public sealed record RenderingOptions
{
    /// <summary>
    /// A single shared instance is safe to hand out because the record has only init setters.
    /// </summary>
    private static readonly RenderingOptions DefaultInstance = new();

    /// <summary>
    /// Gets the options used when a caller supplies none.
    /// </summary>
    public static RenderingOptions Default => DefaultInstance;

    /// <summary>
    /// Gets or sets a value indicating whether a paragraph strikes through its
    /// mark.
    /// </summary>
    public bool HonorVmlTextDecoration { get; init; } = true;

    /// <summary>
    /// Gets the resolution, in dots per inch, the page is painted at.
    /// </summary>
    public float Dpi { get; init; }
}
