/*
 * Describes save options: four permission flags with an all-allowed preset, and encryption choices
 * that keep existing encryption, decrypt, or set passwords with optional permissions.
 */
namespace Lornetec.PDF.Qpdf;

public sealed record QpdfPermissions(
    bool Print,
    bool Copy,
    bool Modify,
    bool Annotate
)
{
    public static readonly QpdfPermissions All = new(true, true, true, true);
}

public abstract record QpdfSaveEncryption
{
    /// <summary>
    /// Encrypt using preserved docs encryption.
    /// </summary>
    public static readonly QpdfSaveEncryption PreserveDefault = new Preserve();

    /// <summary>
    /// A private constructor limits subclasses to the nested records.
    /// </summary>
    private QpdfSaveEncryption()
    {
    }

    public sealed record Preserve : QpdfSaveEncryption;

    public sealed record Decrypt : QpdfSaveEncryption;

    public sealed record SetPassword(
        string UserPassword,
        string OwnerPassword,
        QpdfPermissions? Permissions = null
    ) : QpdfSaveEncryption;
};
