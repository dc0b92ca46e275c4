namespace Lornetec.Docx.Model;

/// <summary>
/// Type of cryptographic algorithm used for protection.
/// </summary>
public enum AlgType
{
    // 	Used for all cryptographic methods, except for hashing.
    TypeAny,

    // Custom Cryptographic Algorithm.
    Custom,
}
