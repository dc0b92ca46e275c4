/*
 * Serializes on-demand license renewals so that concurrent queries share one renewal task instead
 * of each starting their own. Query checks the offline license under _gate, starts a renewal
 * through the activator when none is held, and reports that the license is renewing until that
 * task finishes. A continuation stamps the completion time, and the finished result is reused for
 * 60 seconds before a new renewal may start.
 */
extern alias activation;

using Lornetec.HttpListener.CompareTool.Services;
using activation::Lornetec.Licensing.Activation.Activator;
using Lornetec.Licensing.Validation;
using Lornetec.Utilities.NetStandard;
using log4net;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.HttpListener.CompareTool.Services;

/// <summary>
/// Keeps the query handler's bounded on-demand renewals sequential and deduplicated.
/// </summary>
public sealed class RedlineInEmailLicenseRenewal
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(RedlineInEmailLicenseRenewal));
    private static readonly TimeSpan RenewalCooldown = TimeSpan.FromSeconds(60);

    private readonly RedlineInEmailLicenseService _licenseService;
    private readonly IOfflineLicenseValidator _validator;
    private readonly ILicenseActivator _activator;
    private readonly Func<DateTime> _utcNow;
    private readonly Lock _gate = new();
    private Task<LicenseRenewalResult> _activeRenewal;
    private DateTime? _failedRenewalAtUtc;

    public RedlineInEmailLicenseRenewal(
        RedlineInEmailLicenseService licenseService,
        IOfflineLicenseValidator validator,
        ILicenseActivator activator,
        Func<DateTime> utcNow = null)
    {
        _licenseService = licenseService;
        _validator = validator;
        _activator = activator;
        _utcNow = utcNow ?? (() => DateTimeProvider.UtcNow);
    }

    public RedlineInEmailDesktopLicenseQueryResult Query()
    {
        Task<LicenseRenewalResult> renewal;

        using (_gate.EnterScope())
        {
            // _failedRenewalAtUtc is set whenever the held renewal completes, whatever its
            // outcome; for example, completion at t=0 means queries at t=30s reuse that result,
            // and one at t=61s clears it so the next branch can start afresh.
            if (_failedRenewalAtUtc is { } failureTime && _utcNow() - failureTime > RenewalCooldown)
            {
                _activeRenewal = null;
                _failedRenewalAtUtc = null;
            }

            if (_activeRenewal is null)
            {
                // No renewal is started for a license that fails offline validation;
                // _activeRenewal stays null, so the next query validates again.
                if (_validator.Validate().Status != LicenseStatus.Valid)
                    return _licenseService.CreateSnapshotResult();

                StartRenewalLocked();
            }

            if (!_activeRenewal.IsCompleted)
                return RedlineInEmailDesktopLicenseQueryResult.CreateErrorResult(
                    "license_renewing",
                    "Lornetec Desktop is renewing its license.");

            renewal = _activeRenewal;
        }

        // A faulted or canceled task yields no result and is reported as unreachable below.
        var result = renewal.Status == TaskStatus.RanToCompletion ? renewal.Result : null;
        if (result is null)
            Log.Warn("Renewing the licence for Redline in Email failed.", renewal.Exception);

        if (result is null or { ServerUnreachable: true } or
            { Outcome: LicenseRenewalOutcome.ExpiredServerUnreachable } or
            { Outcome: LicenseRenewalOutcome.NoCachedLicense, KeyAttempt.UnreachableKey: not null })
        {
            return RedlineInEmailDesktopLicenseQueryResult.CreateErrorResult(
                "license_renewal_unreachable",
                "Lornetec Desktop could not reach the license server to renew its license.");
        }

        // NoCachedLicense that is not tied to an unreachable key is reported as invalid.
        if (result.Outcome == LicenseRenewalOutcome.NoCachedLicense)
            return RedlineInEmailDesktopLicenseQueryResult.CreateErrorResult(
                "license_invalid",
                "Lornetec Desktop could not renew its license.");

        return _licenseService.CreateSnapshotResult();
    }

    private void StartRenewalLocked()
    {
        var renewal = _activator.RenewIfDue(LicenseRenewalTrigger.TriedLicenseWhenConnected);
        _activeRenewal = renewal;

        _ = renewal.ContinueWith(_ =>
        {
            using (_gate.EnterScope())
            {
                // Only the renewal still held is stamped, so a completion arriving for a task that
                // has since been replaced cannot start the cooldown of the current one.
                if (ReferenceEquals(_activeRenewal, renewal))
                {
                    _failedRenewalAtUtc = _utcNow();
                }
            }
        }, TaskContinuationOptions.ExecuteSynchronously);
    }
}
