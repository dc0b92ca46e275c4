namespace Lornetec.Docx.Model;

/// <summary>
/// Cryptographic provider type used for document protection.
/// </summary>
public enum CryptProv
{
    // AES encryption
    RsaAES,

    // Other encryption
    RsaFull,

    // Custom encryption algorithm
    Custom,
}
