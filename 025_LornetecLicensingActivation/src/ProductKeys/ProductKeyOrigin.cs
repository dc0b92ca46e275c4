namespace Lornetec.Licensing.Activation.ProductKeys;

/// <summary>
/// Where a product key string came from; passed on save so the host can track precedence (manual &gt; policy HKLM &gt; policy HKCU) and gate
/// host-specific behaviour (e.g. don't persist a non-manual key to host settings).
/// </summary>
public enum ProductKeyOrigin
{
    /// <summary>Origin unknown or not applicable. Hosts treat as manual-equivalent unless specifically caring.</summary>
    None,
    /// <summary>Key typed by the user via the activation UI.</summary>
    Manual,
    /// <summary>Key resolved from <c>HKCU:\Software\Policies\{policy-vendor}\{policy-product}</c> via PRODUCT_VALIDATION.</summary>
    CurrentUser,
    /// <summary>Key resolved from <c>HKLM:\Software\Policies\{policy-vendor}\{policy-product}</c> via PRODUCT_VALIDATION.</summary>
    LocalMachine
}
