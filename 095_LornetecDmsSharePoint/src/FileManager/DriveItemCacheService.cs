/*
 * Caches Graph DriveItems in the process-wide MemoryCache.Default for five seconds. Each entry is
 * keyed by drive ID, item ID and the sorted expand options that were requested.
 * GetDriveItemWithCache first scans every entry for one that belongs to the item and whose options
 * cover the request. Only on a miss does it fetch from Graph, and it then stores the item and any
 * returned children through AddOrUpdateCache. ClearCache drops every key for an item, and all
 * cache reads and writes go through one static lock shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Caching;
using System.Threading.Tasks;
using log4net;

namespace Lornetec.Dms.SharePoint.FileManager;

/// <summary>
/// Provides memory caching functionality for SharePoint DriveItems to optimize performance by reducing redundant Graph API calls.
/// </summary>
public class DriveItemCacheService
{
	#region Static Data
	private static readonly ILog         _logger     = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType);
	private static readonly MemoryCache  _cache      = MemoryCache.Default;
	private static readonly TimeSpan     _cacheExtension = TimeSpan.FromSeconds(5);
	private static readonly object       _cacheLock  = new();
	private static readonly char         _cacheKeySeparator = '/';
	#endregion

	#region Instance Methods

	/// <summary>
	/// Builds a cache key from the full DriveItem identity and request extensions.
	/// Format: {driveId}/{itemId}/{extension1}/{extension2}
	/// </summary>
	public static string GetCacheKey(string driveId, string itemId, string[]? requestExtensions)
	{
		// Sorting makes option order irrelevant: ("d", "i", ["thumbnails", "children"]) gives
		// "d/i/children/thumbnails". With null or empty options the trailing separator is trimmed,
		// so both give "d/i".
		var extensions = requestExtensions == null
			? string.Empty
			: string.Join(_cacheKeySeparator, requestExtensions.OrderBy(e => e));

		return $"{BuildCacheKeyPrefix(driveId, itemId)}{_cacheKeySeparator}{extensions}".TrimEnd(_cacheKeySeparator);
	}

	private static string BuildCacheKeyPrefix(string driveId, string itemId)
	{
		return $"{driveId}{_cacheKeySeparator}{itemId}";
	}

	private static bool IsCachedKeyCompatible(string cachedKey, string[]? requestExtensions)
	{
		// A request without expand options accepts any cached variant of the item.
		if (requestExtensions == null || requestExtensions.Length == 0)
		{
			return true;
		}

		// Skipping the drive and item segments leaves the cached options. A request for
		// ["children"] matches "d/i/children/thumbnails" but not "d/i".
		var parts = cachedKey.Split(_cacheKeySeparator);
		var cachedExtensions = parts.Skip(2).ToList();

		return requestExtensions.All(cachedExtensions.Contains);
	}

	/// <summary>
	/// Adds or updates cache entries for all returned drive items, keyed by the full DriveItem identity.
	/// </summary>
	public void AddOrUpdateCache(List<Microsoft.Graph.Models.DriveItem> driveItems, string driveId, string[]? requestExtensions)
	{
		// The expiration is absolute: each entry lives five seconds from when it was written,
		// however often it is read.
		var cachePolicy = new CacheItemPolicy
		{
			AbsoluteExpiration = DateTime.Now.Add(_cacheExtension)
		};

		lock (_cacheLock)
		{
			driveItems.ForEach(item =>
			{
				var cacheKey = GetCacheKey(driveId, item.Id!, requestExtensions);
				_cache.Set(cacheKey, item, cachePolicy);
			});
		}
	}

	/// <summary>
	/// Removes all cache entries belonging to the given DriveItem.
	/// </summary>
	public void ClearCache(string driveId, string itemId)
	{
		lock (_cacheLock)
		{
			var cachePrefix = BuildCacheKeyPrefix(driveId, itemId);

			// Every expand-option variant of the item is removed, since all of them share the
			// drive/item prefix.
			foreach (var kvp in _cache)
			{
				if (IsMatchingCacheKey(kvp.Key, cachePrefix))
				{
					_cache.Remove(kvp.Key);
				}
			}
		}
	}

	private static bool IsMatchingCacheKey(string cacheKey, string cachePrefix)
	{
		// Requiring the separator or the end of the key after the prefix stops prefix "d/i" from
		// matching "d/i2/children", while it still matches "d/i" and "d/i/children".
		if (!cacheKey.StartsWith(cachePrefix, StringComparison.Ordinal))
		{
			return false;
		}

		if (cacheKey.Length == cachePrefix.Length)
		{
			return true;
		}

		return cacheKey[cachePrefix.Length] == _cacheKeySeparator;
	}

	/// <summary>
	/// Gets a DriveItem by its ID, utilizing the cache if available.
	/// </summary>
	public async Task<Microsoft.Graph.Models.DriveItem> GetDriveItemWithCache(
		Microsoft.Graph.GraphServiceClient graphClient,
		string driveId,
		string itemId,
		params string[]? requestExtensions)
	{
		var cachePrefix = BuildCacheKeyPrefix(driveId, itemId);

		lock (_cacheLock)
		{
			// The first compatible entry found is returned, so when several variants are cached,
			// the one returned depends on enumeration order.
			foreach (var kvp in _cache)
			{
				if (!IsMatchingCacheKey(kvp.Key, cachePrefix))
				{
					continue;
				}

				if (!IsCachedKeyCompatible(kvp.Key, requestExtensions))
				{
					continue;
				}

				return (Microsoft.Graph.Models.DriveItem)kvp.Value!;
			}
		}

		var driveItem = await graphClient.Drives[driveId].Items[itemId]
			.GetAsync(config =>
			{
				// On a miss the options are sent to Graph as the expand list; an empty list sends
				// none.
				if (requestExtensions != null && requestExtensions.Length > 0)
				{
					config.QueryParameters.Expand = requestExtensions;
				}
			}).ConfigureAwait(false);

		// Children are cached without options. A later plain request for a child is then served
		// from the cache, while one asking for expand options still goes to Graph.
		if (driveItem!.Children != null)
		{
			AddOrUpdateCache(driveItem.Children, driveId, null);
		}

		AddOrUpdateCache([driveItem], driveId, requestExtensions);

		return driveItem;
	}
	#endregion
}
