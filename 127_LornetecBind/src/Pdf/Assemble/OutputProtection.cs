namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Opt-in PDF encryption and permissions for the output document.
/// </summary>
/// <param name="UserPassword">PDF user password (open/view password).</param>
/// <param name="OwnerPassword">PDF owner password (change permissions/password).</param>
public sealed record OutputProtection(
    string? UserPassword,
    string? OwnerPassword)
{
    /// <summary>Allow printing.</summary>
    public bool AllowPrint { get; init; } = true;

    /// <summary>Allow copying content.</summary>
    public bool AllowCopy { get; init; } = true;

    /// <summary>Allow modifying the document.</summary>
    public bool AllowModify { get; init; }

    /// <summary>Allow adding annotations.</summary>
    public bool AllowAnnotate { get; init; }
}
