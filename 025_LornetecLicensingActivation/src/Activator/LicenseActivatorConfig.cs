/*
 * Tunable activator settings: two day-count windows, defaulting to 3 and 2, plus a predicate over
 * key origin.
 */
using Lornetec.Licensing.Activation.ProductKeys;
using System;

namespace Lornetec.Licensing.Activation.Activator;

public class LicenseActivatorConfig
{
    public int NearExpiryValidateWindowDays { get; set; } = 3;
    public int GraceRenewWindowDays { get; set; } = 2;
    /// <summary>
    /// The default predicate returns true for every origin, including None.
    /// </summary>
    public Func<ProductKeyOrigin, bool> ManagedKeysReplace { get; set; } = _ => true;
}
