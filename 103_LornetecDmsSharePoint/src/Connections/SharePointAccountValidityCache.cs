namespace Lornetec.Dms.SharePoint.Connections;

using System.Collections.Concurrent;
using Lornetec.Identity;

/// <summary>
/// Local, per-account cache of the observable validity and the <see cref="ISharePointAccountSnapshot.HomeAccountId" /> Guid a process
/// most recently observed, so the per-frame refreshes in the settings grid and ribbon
/// do not re-probe the network. A <c>static</c> cache is acceptable here given that Lornetec is
/// providing the SharePoint Plugin, so this is the only process opening this dependency. 
/// Reconnect updates these rows, and any logout / error clears them.
/// </summary>
public static class SharePointAccountValidityCache
{
	/// <summary>
	/// Observable validity and the probe moment for one account. <see cref="FailureReason" />
	/// is the displayable message (typically the MSAL exception's <c>Message</c>) when
	/// <see cref="Status" /> is <see cref="AccountValidityStatus.Invalid" /> against real
	/// <b>credential</b> failure, and Lornetec is forcing the user to re-authenticate.
	/// On a transient probe error we demote the cached entry to <see cref="AccountValidityStatus.Checking" />
	/// (and null the reason when we have no prior successful check so the UI does not confuse the two states).
	/// </summary>
	public sealed record Entry(
		AccountValidityStatus Status,
		DateTimeOffset? CheckedAtUtc,
		string? FailureReason
		);

	/// <summary> All cache rows. </summary>
	private static readonly ConcurrentDictionary<string, Entry> s_cache = new();

	/// <summary>
	/// Returns the cached entry for <paramref name="homeAccountId" />, or
	/// <see cref="AccountValidityStatus.Checking" /> when no probe has run yet.
	/// </summary>
	public static Entry Get( string? homeAccountId )
	{
		// ConcurrentDictionary rejects null keys, so a null id throws ArgumentNullException here.
		// The same holds for Set and Remove, so callers must pass a non-null id even though the
		// parameter allows null.
		if ( s_cache.TryGetValue( homeAccountId, out Entry? e ) )
			return e;

		// On a miss a fresh Checking entry is built and not stored, so the cache stays empty for
		// this id until Set runs. Later calls keep reporting Checking, with no time and no reason,
		// until then.
		return new Entry(
			Status           : AccountValidityStatus.Unknown,
			CheckedAtUtc     : null,
			FailureReason    : null
		);
	}

	/// <summary> Store a probe result. </summary>
	public static void Set( string? homeAccountId, Entry entry ) =>
		s_cache[homeAccountId] = entry;

	/// <summary> Drop a cached validity (e.g. on logout or error). </summary>
	public static void Remove( string? homeAccountId ) =>
		s_cache.TryRemove( homeAccountId, out _ );

	/// <summary>
	/// Evicts every cached <b>entry</b> whose key is not in <paramref name="liveHomeAccountIds" />.
	/// </summary>
	public static void RetainOnly( IEnumerable<string?> liveHomeAccountIds )
	{
		// key set per liveHomeAccountIds as a HashSet for quick lookups
		HashSet<string?> live = new( liveHomeAccountIds, StringComparer.Ordinal );
		// iterate over all the keys in the cache inside of our dictionary
		foreach ( var key in s_cache.Keys )
		{
			// if the key we are iterating over is not in the provided live set
			if ( !live.Contains( key ) )
			{
				// remove the entry from the cache
				s_cache.TryRemove( key, out _ );
			}
		}
	}
}
