namespace Lornetec.Dms.SharePoint.Telemetry;

/// <summary>
/// Static keys for structured event names emitted by the SharePoint module.
/// Use these constants once and reference them everywhere.
/// </summary>
public static class SharePointEvents
{
	#region Auth lifecycle events

	/// <summary>
	/// These values are wire names for emitted events, so renaming one breaks any query or
	/// dashboard that filters on it.
	/// </summary>
	public const string AuthInitialised = "sharepoint.auth.initialised";
	public const string AuthAcquireStarted = "sharepoint.auth.acquire.started";
	public const string AuthAcquireSucceededSilent = "sharepoint.auth.acquire.succeeded.silent";
	public const string AuthAcquireSucceededInteractive = "sharepoint.auth.acquire.succeeded.interactive";
	public const string AuthAcquireCancelled = "sharepoint.auth.acquire.cancelled";
	/// <summary>
	/// Silent and interactive failures have separate names so a silent miss that falls back to a
	/// prompt can be told apart from a failed prompt.
	/// </summary>
	public const string AuthAcquireFailedSilent = "sharepoint.auth.acquire.failed.silent";
	public const string AuthAcquireFailedInteractive = "sharepoint.auth.acquire.failed.interactive";
	/// <summary>
	/// For an acquire request that is debounced rather than sent as a new sign-in.
	/// </summary>
	public const string AuthAcquireDebounced = "sharepoint.auth.acquire.debounced";

	/// <summary>
	/// Raised when the browser window (browser/brokered interactive) fails to construct in
	/// the current calling context — e.g. the host lacks a message loop or
	/// minimum STA — so the device-code fallback fires. Distinct from
	/// <see cref="AuthAcquireFailedInteractive"/>, which means a window opened but authentication
	/// failed on its content (bad credentials, MFA denial, brokered UI error).
	/// </summary>
	public const string AuthBrokerUnavailable = "sharepoint.auth.broker.unavailable";

	/// <summary>
	/// Raised once when a Graph request carried a 401 with a
	/// <c>WWW-Authenticate: … error="insufficient_claims"</c> challenge — the token was otherwise
	/// valid (not expired, broker intact) but its Continuous-Access-Evaluation claims no
	/// longer satisfied the tenant. Raised by the Graph module's CAE retry handler.
	/// </summary>
	public const string AuthClaimsChallengeReceived = "sharepoint.auth.cae.challenge_received";

	/// <summary>
	/// Ends the auth lifecycle; the events above pair started with succeeded, cancelled or failed.
	/// </summary>
	public const string AuthSignedOut = "sharepoint.auth.signed_out";

	#endregion

	#region Resolver events

	public const string ResolverClassified = "sharepoint.resolver.classified";
	public const string ResolverSucceeded = "sharepoint.resolver.succeeded";
	public const string ResolverFailed = "sharepoint.resolver.failed";
	/// <summary>
	/// The failure suffixes match ResolutionFailureReason members, but only some reasons have their
	/// own event; the others fall under ResolverFailed.
	/// </summary>
	public const string ResolverFailedUnrecognised = "sharepoint.resolver.failed.unrecognised";
	public const string ResolverFailedNotSaved = "sharepoint.resolver.failed.not_saved";
	public const string ResolverFailedAccessDenied = "sharepoint.resolver.failed.access_denied";
	public const string ResolverFailedNotFound = "sharepoint.resolver.failed.not_found";
	public const string ResolverShortLinkFollowed = "sharepoint.resolver.shortlink.followed";
	public const string ResolverSafelinkUnwrapped = "sharepoint.resolver.safelink.unwrapped";
	public const string ResolverOfficeUriUnwrapped = "sharepoint.resolver.office_uri.unwrapped";
	public const string ResolverHydratedFallback = "sharepoint.resolver.hydrated_fallback";
	public const string ResolverMappedDrivePromoted = "sharepoint.resolver.mapped_drive.promoted";
	public const string ResolverVersionPinned = "sharepoint.resolver.version_pinned";

	#endregion

	#region Discovery events

	public const string DiscoveryStarted = "sharepoint.discovery.started";
	public const string DiscoverySourceSucceeded = "sharepoint.discovery.source.succeeded";
	public const string DiscoverySourceFailed = "sharepoint.discovery.source.failed";
	/// <summary>
	/// The suffix records that a 403 for a guest account caused the skip, so it is counted apart
	/// from DiscoverySourceFailed.
	/// </summary>
	public const string DiscoverySourceSkippedGuest = "sharepoint.discovery.source.skipped.guest_403";
	public const string DiscoverySourceNotImplemented = "sharepoint.discovery.source.not_implemented";
	public const string DiscoveryCompleted = "sharepoint.discovery.completed";

	#endregion

	#region Graph API events

	public const string GraphRequestSent = "sharepoint.graph.request.sent";
	/// <summary>
	/// Throttled marks the rejected request; backoff marks the wait that follows, so one throttle
	/// can yield both events.
	/// </summary>
	public const string GraphRequestThrottled = "sharepoint.graph.request.throttled";
	public const string GraphRateLimitBackoff = "sharepoint.graph.ratelimit.backoff";
	public const string GraphRequestFailed = "sharepoint.graph.request.failed";
	public const string GraphPaginationNextLink = "sharepoint.graph.pagination.nextlink";

	#endregion

	#region Sync catalog events

	public const string SyncRootCatalogLoaded = "sharepoint.sync.catalog.loaded";
	/// <summary>
	/// Emitted when the sync registry holds no mounts, so an empty catalog is not logged as a load
	/// failure.
	/// </summary>
	public const string SyncRootRegistryEmpty = "sharepoint.sync.catalog.empty";
	public const string SyncRootMatchedLocal = "sharepoint.sync.match.local";
	public const string SyncRootMatchedUrl = "sharepoint.sync.match.url";

	#endregion

	#region Picker events

	public const string PickerOpened = "sharepoint.picker.opened";
	/// <summary>
	/// Hum on and off come in pairs around a stretch of picker activity.
	/// </summary>
	public const string PickerHumOn = "sharepoint.picker.hum.on";
	public const string PickerHumOff = "sharepoint.picker.hum.off";
	public const string PickerFileSelected = "sharepoint.picker.file.selected";
	public const string PickerCancelled = "sharepoint.picker.cancelled";

	#endregion
}
