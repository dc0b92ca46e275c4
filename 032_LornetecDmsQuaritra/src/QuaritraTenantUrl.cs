namespace Lornetec.Dms.Quaritra;

/// <summary>
/// Strict normalization of the SharePoint tenant URL that keys the Renvobex 365 export and its token cache.
/// </summary>
public static class QuaritraTenantUrl
{
    /// <summary>
    /// Validates <paramref name="value"/> as an HTTPS origin and returns its canonical form.
    /// </summary>
    /// <param name="value">Tenant base URL.</param>
    /// <returns>Normalized absolute URI.</returns>
    /// <exception cref="ArgumentException">
    /// Thrown when the URL is not HTTPS or contains unsupported URL parts.
    /// </exception>
    public static Uri Normalize(string? value)
    {
        // The scheme check ignores case, and both an empty path and "/" are accepted as the root.
        if (!Uri.TryCreate(value?.Trim(), UriKind.Absolute, out Uri? uri)
            || !string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)
            || !string.IsNullOrEmpty(uri.UserInfo)
            || !string.IsNullOrEmpty(uri.Fragment)
            || !string.IsNullOrEmpty(uri.Query)
            || (uri.AbsolutePath != "/" && uri.AbsolutePath.Length != 0))
        {
            throw new ArgumentException(
                "Renvobex 365 SDK base URL must be an HTTPS origin without credentials, query, fragment, or path.",
                nameof(value));
        }

        return new Uri(uri.GetLeftPart(UriPartial.Authority));
    }

    /// <summary>
    /// Returns normalized URL or null when validation fails.
    /// </summary>
    /// <param name="value">Tenant URL candidate.</param>
    /// <returns>Normalized URI or null.</returns>
    public static Uri? TryNormalize(string? value)
    {
        // Handled here so blank input yields null without building and catching an exception.
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        try
        {
            return Normalize(value);
        }
        catch (ArgumentException)
        {
            // Only ArgumentException is caught, which is what Normalize throws on validation
            // failure.
            return null;
        }
    }
}
