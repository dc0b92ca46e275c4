namespace Lornetec.Identity;

/// <summary>
/// Injectable event-id configuration for the identity auth flow.
/// Consumers that already have an established numbering scheme (e.g. a
/// host application wiring identity into a shared event-id ledger that
/// must not collide with its existing event ids) inject their own
/// mappings here. Every field is init-settable.
/// </summary>
/// <param name="Initialised">Fires once after MSAL is constructed.</param>
/// <param name="AcquireStarted">Fires at the start of every <c>AcquireTokenAsync</c> call, before any silent or interactive prompt runs.</param>
/// <param name="AcquireSucceededSilent">Fires when a cached or refreshed access token is returned with no user interaction.</param>
/// <param name="AcquireSucceededInteractive">Fires when a brand-new interactive acquisition completes successfully.</param>
/// <param name="AcquireCancelled">Fires when the user cancels the interactive prompt (e.g. closes the dialog).</param>
/// <param name="AcquireFailedSilent">Fires when silent acquisition fails.</param>
/// <param name="AcquireFailedInteractive">Fires when interactive acquisition fails for any reason other than an explicit user cancel.</param>
/// <param name="AcquireDebounced">Fires when a second <c>AcquireTokenAsync</c> call arrives while a previous interactive call is still in flight and is therefore debounced.</param>
/// <param name="BrokerUnavailable">Fires when the OS authentication broker is not available.</param>
/// <param name="SignedOut">Fires when a previously-stored MSAL account is successfully removed.</param>
public sealed record IdentityAuthEventIds(
    string Initialised,
    string AcquireStarted,
    string AcquireSucceededSilent,
    string AcquireSucceededInteractive,
    string AcquireCancelled,
    string AcquireFailedSilent,
    string AcquireFailedInteractive,
    string AcquireDebounced,
    string BrokerUnavailable,
    string SignedOut
);
