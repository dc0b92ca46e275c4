namespace Lornetec.Docx.Model;

/// <summary>
/// Class of hash algorithm used for protection.
/// </summary>
public enum AlgClass
{
    // MD2, MD4, MD5, etc.
    Hash,

    // Custom Hashing
    Custom, // Custom Hashing Algorithm, e.g. Streebog
}
