/*
 * Closed set of save encryption choices: keep, remove, or set passwords; the private constructor
 * permits only these nested records.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lornetec.PDF.Qpdf;

public abstract record QpdfSaveEncryption
{
    public static readonly QpdfSaveEncryption PreserveDefault = new Preserve();

    private QpdfSaveEncryption()
    {
    }

    public sealed record Preserve() : QpdfSaveEncryption;

    public sealed record Decrypt() : QpdfSaveEncryption;

    public sealed record SetPassword(string UserPassword, string OwnerPassword) : QpdfSaveEncryption;
}
