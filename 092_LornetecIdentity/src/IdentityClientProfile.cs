namespace Lornetec.Identity;

using System;
using System.Collections.Generic;

using Microsoft.Identity.Client;

/// <summary>
/// Per-host configuration for the identity coordinator. Consumers instantiate a profile
/// at startup and pass it to the coordinator. Identity-side differences between hosts
/// live here as named fields rather than as #if branches inside the coordinator body.
/// </summary>
public sealed record IdentityClientProfile
{
    /// <summary>Host display name used in interactive prompts and audit messages.</summary>
    public required String DisplayName { get; init; }

    /// <summary>
    /// Source of the MSAL ClientId in GUID form.
    /// </summary>
    public required Func<String> ClientIdSource { get; init; }

    /// <summary>
    /// Setting name used to look up the ClientId. Kept distinct from
    /// <see cref="ClientIdSource"/> because the lookup needs the name, not the
    /// resolved value.
    /// </summary>
    public required String ClientIdSettingName { get; init; }

    /// <summary>
    /// MSAL cloud selector delegate. Resolution is deferred until it is needed
    /// rather than evaluated at construction.
    /// </summary>
    public required Func<AzureCloudInstance> CloudInstanceSource { get; init; }

    /// <summary>
    /// Optional override for the MSAL authority. Null when no override applies.
    /// </summary>
    public Func<String>? AuthorityOverrideSource { get; init; }

    /// <summary>
    /// OIDC identity-only scopes used by <c>CheckAccountValidityAsync</c>'s silent probe.
    /// </summary>
    public required IReadOnlyCollection<String> ValidityProbeScopes { get; init; }

    /// <summary>
    /// File name for the serialized token cache.
    /// </summary>
    public required String CacheFileName { get; init; }

    /// <summary>
    /// Safety timeout for a single interactive sign-in.
    /// </summary>
    public required TimeSpan InteractiveSignInTimeout { get; init; }

    /// <summary>
    /// Event identifiers used for the coordinator's auth event stream.
    /// </summary>
    public required IdentityAuthEventIds Events { get; init; }

    /// <summary>
    /// Counter sink the coordinator reports auth outcomes to.
    /// </summary>
    public required IIdentityAuthCounters Counters { get; init; }

    /// <summary>
    /// Whether the coordinator rejects consumer/Live MSAs.
    /// </summary>
    public Boolean RejectConsumerMsa { get; init; }

    /// <summary>
    /// Whether the coordinator debounces terminal silent-acquire failures by remembering
    /// the homeAccountId that just failed and short-circuiting the next silent attempt for
    /// that account.
    /// </summary>
    public Boolean DebounceSilentFailures { get; init; }
}
