/*
 * Decides whether a stored licence activation still holds by checking three things: the signature
 * over its fields, whether the machine's system id matches, and where the caller's UTC now falls
 * against the check period, grace period and expiry. Signature checks go through the injected
 * encryption wrapper and system id checks through the injected generator.
 */
using System;
using System.Globalization;
using System.Text;
using log4net;

namespace Lornetec.Licensing.Validation;

internal class ActivationVerifier : IActivationVerifier
{
    private ILicenseSystemInfoGenerator licenseSystemInfoGenerator;
    private IEncryptionWrapper encryptionWrapper;

    private static readonly ILog Log = LogManager.GetLogger(typeof(ActivationVerifier));

    public ActivationVerifier(ILicenseSystemInfoGenerator licenseSystemInfoGenerator, IEncryptionWrapper encryptionWrapper)
    {
        this.licenseSystemInfoGenerator = licenseSystemInfoGenerator;
        this.encryptionWrapper = encryptionWrapper;
    }

    /// <summary>
    /// A check period of -1 turns off time checks, so the activation counts as valid at any time.
    /// Otherwise it is valid up to and including the end of the grace period.
    /// </summary>
    public bool IsValidWithGracePeriod(LicenseActivation activation, DateTime utcNow)
    {
        var result = false;

        if (activation.LicenseCheckPeriod == -1)
        {
            Log.Debug("Skip grace period.");
            return true;
        }

        if (activation.LicenseCheckPeriod != -1)
        {
            var endGracePeriod = GracePeriodEndUtc(activation);
            if (endGracePeriod >= utcNow)
            {
                result = true;
            }

            Log.Debug($"Valid with grace period for {endGracePeriod} was {result}.");
        }

        return result;
    }

    /// <summary>
    /// Grace ends check-period days after activation plus grace days, with grace floored at zero.
    /// For example, activation at day 0 with check 30 and grace 7 ends at day 37, and grace -5 ends
    /// at day 30.
    /// </summary>
    public static DateTime GracePeriodEndUtc(LicenseActivation activation) =>
        LicenseUtils.AddDaysSaturating(ActivatedUtc(activation), CheckPeriod(activation));

    private static DateTime ActivatedUtc(LicenseActivation activation) =>
        LicenseUtils.AddDaysSaturating(activation.ActivatedOn.ToUniversalTime(), activation.LicenseCheckPeriod);

    private static int CheckPeriod(LicenseActivation activation) =>
        Math.Max(activation.LicenseGracePeriod, 0);

    public bool IsPastCheckPeriod(LicenseActivation activation, DateTime utcNow)
    {
        if (activation.LicenseCheckPeriod == -1)
        {
            return false;
        }

        // The comparison is strict, so a time exactly at the end of the check period is not yet
        // past it.
        return utcNow > ActivatedUtc(activation);
    }

    public bool IsExpired(LicenseActivation activation, DateTime utcNow) =>
        !LicenseUtils.IsActive(utcNow, activation.ExpiresOn);

    public bool VerifyActivationSignature(LicenseActivation activation)
    {
        var verified = false;
        try
        {
            // The fields are joined as UTF-8 with NUL separators in this exact order, with the
            // literal {} in the constraints slot. Any change in their order or text changes the
            // blob, and existing signatures no longer match.
            var blob = LicenseUtils.GetSigningBlob(new[]
            {
                activation.Version.ToString(CultureInfo.InvariantCulture),
                activation.Description,
                activation.ProductName,
                activation.ProductKey,
                activation.CustomerName,
                activation.LicenseType,
                activation.LicenseIsTrial.ToString(),
                activation.LicenseActivatedOn,
                activation.LicenseCheckPeriod.ToString(CultureInfo.InvariantCulture),
                activation.LicenseGracePeriod.ToString(CultureInfo.InvariantCulture),
                activation.LicenseExpiresOn,
                "{}",
                activation.LicenseSystemId,
                activation.LicenseActivationId,
            }, Encoding.UTF8, "\0");

            verified = encryptionWrapper.Verify(blob, activation.LicenseActivationSig);
        }
        catch (Exception e)
        {
            // Any exception while building or checking the blob is logged, and the method returns
            // false.
            Log.Error(e);
        }

        return verified;
    }

    public bool VerifySystemId(string responseSystemId) =>
        licenseSystemInfoGenerator.GetSystemId().ToUpperInvariant()
            .Equals(responseSystemId, StringComparison.OrdinalIgnoreCase);
}
