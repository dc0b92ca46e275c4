using System;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using Lornetec.Identity;
using Microsoft.Identity.Client;

namespace Lornetec.Office.Mip;

/// <summary>
/// Builds the <see cref="IdentityClientProfile"/> used by the MIP integration. Pinned settings: the
/// <c>aadrm.com/user_impersonation</c> protection scope, which is also used as the validity-probe
/// scope list.
/// </summary>
public static class MipIdentityProfile
{
    /// <summary>
    /// Resource scope Lornetec requests for every MIP protection operation.
    /// </summary>
    internal static readonly ImmutableArray<string> ProtectionScopes = ImmutableCollectionsMarshal.AsImmutableArray(new[]
    {
        "https://aadrm.com/user_impersonation",
    });

    /// <summary>Time allowed for each MIP interactive acquire (5 minutes).</summary>
    private static readonly TimeSpan InteractiveSignInTimeout = TimeSpan.FromMinutes(5);

    private static readonly IdentityAuthEventIds Events = new(
        Initialised: "mip.auth.initialised",
        AcquireStarted: "mip.auth.acquire.started",
        AcquireSucceededSilent: "mip.auth.acquire.succeeded.silent",
        AcquireSucceededInteractive: "mip.auth.acquire.succeeded.interactive",
        AcquireCancelled: "mip.auth.acquire.cancelled",
        AcquireFailedSilent: "mip.auth.acquire.failed.silent",
        AcquireFailedInteractive: "mip.auth.acquire.failed.interactive",
        AcquireDebounced: "mip.auth.acquire.debounced",
        BrokerUnavailable: "mip.auth.broker.unavailable",
        SignedOut: "mip.auth.signedout");

    /// <summary>Environment variable / settings key for the per-app app-registration override.</summary>
    public const string ClientIdSettingName = "MipClientId";

    /// <summary>
    /// Builds an <see cref="IdentityClientProfile"/> for MIP authentication from the configured OAuth
    /// client id and authority sources.
    /// </summary>
    /// <param name="clientIdSource">Raw per-app app-registration client id. Null / empty uses the shared default registration.</param>
    /// <param name="authoritySource">Authority used when a per-app client id is configured.</param>
    /// <returns>Profile for MIP's Azure AD flow.</returns>
    public static IdentityClientProfile Create(
        Func<string> clientIdSource,
        Func<string> authoritySource)
    {
        // Both sources are read each time the profile needs them, not once here, so configuration
        // changes take effect without rebuilding the profile.
        return new IdentityClientProfile
        {
            DisplayName = "Microsoft Purview",
            // Per-app first, falling back to the shared default registration.
            ClientIdSource = () => ResolveClientId(clientIdSource()),
            ClientIdSettingName = "MipClientId or AzureApplicationClientId",
            CloudInstanceSource = AzureCloudConfig.ResolveCloudInstance,
            // No per-app client id ⇒ no authority override.
            AuthorityOverrideSource = () => !string.IsNullOrWhiteSpace(clientIdSource())
                ? authoritySource()
                : null,
            ValidityProbeScopes = ProtectionScopes,
            CacheFileName = "lornetec_msal_cache.dat",
            InteractiveSignInTimeout = InteractiveSignInTimeout,
            Events = Events,
            Counters = new NoOpIdentityAuthCounters(),
            RejectConsumerMsa = true,
            DebounceSilentFailures = true,
        };
    }

    /// <summary>Configured per-app value when usable, otherwise the shared default registration (null when neither is configured).</summary>
    internal static string ResolveClientId(string configured)
    {
        // A blank or whitespace value falls through to the shared registration, which may itself
        // be null when nothing is configured.
        return string.IsNullOrWhiteSpace(configured)
            ? LornetecAppRegistration.ReadClientId()
            : configured;
    }
}

/// <summary>
/// No-op <see cref="IIdentityAuthCounters"/> used by the MIP identity profile.
/// </summary>
internal sealed class NoOpIdentityAuthCounters : IIdentityAuthCounters
{
    /// <summary>
    /// Every counter is deliberately empty; the profile requires a counters object, but MIP records
    /// no metrics beyond the event ids.
    /// </summary>
    public void AcquireSilentSucceeded()
    {
    }

    public void AcquireSilentFailed()
    {
    }

    public void AcquireInteractiveSucceeded()
    {
    }

    public void AcquireInteractiveCancelled()
    {
    }

    public void AcquireInteractiveFailed()
    {
    }

    public void BrokerUnavailable()
    {
    }

    public void DebounceHit()
    {
    }

    public void ValidityProbeValid()
    {
    }

    public void ValidityProbeInvalid()
    {
    }

    public void ValidityProbeUnknown()
    {
    }

    public void SignOutScoped()
    {
    }

    public void TenantRoutingMatched()
    {
    }

    public void TenantRoutingMissed()
    {
    }
}
