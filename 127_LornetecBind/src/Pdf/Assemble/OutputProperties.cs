namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Document metadata written to the output PDF. Author, subject and keywords are optional.
/// </summary>
public sealed record OutputProperties
{
    /// <summary>Document title.</summary>
    public string Title { get; init; }

    /// <summary>Document author.</summary>
    public string? Author { get; init; }

    /// <summary>Document subject.</summary>
    public string? Subject { get; init; }

    /// <summary>Keyword metadata.</summary>
    public string? Keywords { get; init; }
}
