/*
 * IOException carrying an OpcPackageError reason and an optional subject naming the offending
 * entry or part.
 */
namespace Lornetec.Opc;

public sealed class OpcPackageException : IOException
{
    private readonly OpcPackageError reason;
    private readonly string? subject;

    public OpcPackageException(
        OpcPackageError reason,
        string message,
        string? subject = null,
        Exception? innerException = null)
        : base(message, innerException)
    {
        this.reason = reason;
        this.subject = subject;
    }

    public OpcPackageError Reason => this.reason;

    public string? Subject => this.subject;

    /// <summary>
    /// Returns null for any value over 256 characters or containing a control character, so such
    /// names are never carried as subjects.
    /// </summary>
    internal static string? SafeSubject(string? value)
    {
        if (value is null || value.Length > 256 ||
            !value.All(c => !char.IsControl(c)))
        {
            return null;
        }

        return value;
    }
}
