/*
 * Turns the offline validator's view of the Desktop-persisted license into a Redline in Email
 * query result. CreateSnapshotResult calls TryValidate, which maps the missing, unreadable and
 * malformed statuses and unsupported tiers to error codes. Otherwise it builds a snapshot holding
 * the stored license text, a version string, a SHA-256 fingerprint and the current UTC time. The
 * clock and the version lookup are injected functions, so tests can fix them, and the class keeps
 * no result between calls.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Lornetec.Licensing.Validation;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.HttpListener.CompareTool.Services
{
    /// <summary>
    /// Validates the Desktop-persisted license and returns the exact Redline in Email snapshot.
    /// </summary>
    public sealed class RedlineInEmailLicenseService
    {
        private readonly IOfflineLicenseValidator _licenseValidator;
        private readonly Func<DateTime> _utcNow;
        private readonly Func<string> _desktopVersionProvider;

        public RedlineInEmailLicenseService(
            IOfflineLicenseValidator licenseValidator,
            Func<DateTime>? utcNow = null,
            Func<string>? desktopVersionProvider = null)
        {
            _licenseValidator = licenseValidator;
            _utcNow = utcNow ?? (() => DateTimeProvider.UtcNow);
            // The default provider uses the executing assembly's version, or "unknown" if the
            // assembly has no version.
            _desktopVersionProvider = desktopVersionProvider ?? (() => Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "unknown");
        }

        public RedlineInEmailDesktopLicenseQueryResult CreateSnapshotResult()
        {
            if (!TryValidate(out var snapshot, out var error))
            {
                // TryValidate sets error on every false return, so dereferencing it here is sound.
                return RedlineInEmailDesktopLicenseQueryResult.CreateErrorResult(error!.Error, error.Message);
            }

            return RedlineInEmailDesktopLicenseQueryResult.CreateSuccessResult(
                snapshot!.License,
                snapshot.DesktopVersion,
                snapshot.LicenseFingerprint,
                snapshot.ValidatedAt);
        }

        private bool TryValidate(
            out RedlineInEmailDesktopLicenseResponse? snapshot,
            out RedlineInEmailDesktopLicenseErrorResponse? error)
        {
            snapshot = null;
            error = null;

            var licenseSnapshot = _licenseValidator.Validate();
            // Any status not named in this switch falls through to the tier check instead of being
            // rejected here.
            switch (licenseSnapshot.Status)
            {
                case LicenseStatus.Missing:
                    error = new RedlineInEmailDesktopLicenseErrorResponse("license_not_found", "Lornetec Desktop does not have a persisted license.");
                    return false;
                case LicenseStatus.Unreadable:
                    error = new RedlineInEmailDesktopLicenseErrorResponse("license_unreadable", $"Lornetec Desktop license could not be read: {licenseSnapshot.ReadError}");
                    return false;
                case LicenseStatus.Malformed:
                    error = new RedlineInEmailDesktopLicenseErrorResponse("license_invalid", "Lornetec Desktop license is malformed.");
                    return false;
            }

            // Only the Subscription and OneOff tiers pass; any other tier becomes
            // license_not_supported.
            if (licenseSnapshot.Tier != LicenseTier.Subscription && licenseSnapshot.Tier != LicenseTier.OneOff)
            {
                error = new RedlineInEmailDesktopLicenseErrorResponse("license_not_supported", "Lornetec Desktop license is not valid for Redline in Email.");
                return false;
            }

            var license = licenseSnapshot.StoredText!;
            snapshot = new RedlineInEmailDesktopLicenseResponse(
                license,
                _desktopVersionProvider(),
                ComputeLicenseFingerprint(license),
                _utcNow());
            return true;
        }

        /// <summary>
        /// Lowercase hex of the SHA-256 digest of the UTF-8 license text, always 64 characters, so
        /// identical license text always yields the same fingerprint.
        /// </summary>
        private static string ComputeLicenseFingerprint(string license)
        {
            var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(license));
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }
    }
}
