namespace Lornetec.Office.Mip;

/// <summary>
/// Configuration options for the Lornetec Microsoft Purview (MIP) integration.
/// </summary>
public sealed record MipOptions
{
    /// <summary>
    /// Optional Microsoft Entra ID (Azure AD) app registration client ID (GUID) for MSAL-based MIP authentication.
    /// </summary>
    public string ClientIdOverride { get; init; }
}
