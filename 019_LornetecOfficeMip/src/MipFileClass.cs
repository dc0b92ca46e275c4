namespace Lornetec.Office.Mip;

/// <summary>
/// How a file appears before MIP is asked to open it, for the caller that decides whether to run the (slow)
/// MIP path at all.
/// </summary>
public enum MipFileClass
{
    /// <summary>AIP/IPC encrypted wrapper structures MIP can try to open.</summary>
    RmsProtected,
    /// <summary>A password-encrypted Office file, which MIP's service cannot unlock without a password prompt.</summary>
    PasswordEncrypted,

    /// <summary>Looks like an ordinary Office/PDF file; no MIP signature was found.</summary>
    Plain,

    /// <summary>No signature was recognised (too short, or an unfamiliar format).</summary>
    Unknown,
}
