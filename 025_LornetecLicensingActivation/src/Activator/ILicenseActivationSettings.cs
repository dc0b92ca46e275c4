using Lornetec.Licensing.Activation.ProductKeys;
using System;

namespace Lornetec.Licensing.Activation.Activator;

/// <summary>
/// Storage of license activation. Host-specified; implementations own persistence and admin-policy gating
/// </summary>
public interface ILicenseActivationSettings
{
    // Trial
    string? GetTrialSettingForProductId(string productId);
    /// <summary>
    /// Trial state is stored as a string per product id; null from the getter means nothing is
    /// stored for that product.
    /// </summary>
    void SetTrialSettingForProductId(string productId, string value);

    // Activation status
    void SaveActivationKeyOrigin(ProductKeyOrigin origin);
    /// <summary>Origin of the cached product key. <see cref="ProductKeyOrigin.None"/> when no key is cached.</summary>
    ProductKeyOrigin GetActivationKeyOrigin();

    // Activated key
    string? GetActivatedProductKey();
    /// <summary>
    /// No clearing overload exists here, so removal of the cached key is left to the
    /// implementation.
    /// </summary>
    void SetActivatedProductKey(string productKey);

    // Last validation DateTime in UTC
    DateTime? GetLastLicenseValidation();
    /// <summary>
    /// Callers pass a UTC time; the getter returns null when no validation has been recorded.
    /// </summary>
    void SetLastLicenseValidation(DateTime utcNow);  
}
