/*
 * Caches Microsoft Graph drive items in the process-wide default MemoryCache for five seconds.
 * Each key is the drive id, the item id and the sorted expand extensions, joined with '/'.
 * GetDriveItemWithCache looks for a cached entry of the same drive and item whose key lists every
 * requested extension. Otherwise it fetches the item from Graph, then caches the item's children
 * without extensions and the item with them. ClearCache removes keys by their drive/item text, and
 * all state is static, so every instance shares one cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Caching;
using System.Threading.Tasks;
using log4net;
using Microsoft.Graph;
using Microsoft.Graph.Drives.Item.Items.Item;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions;

namespace Lornetec.Dms.SharePoint.FileManager
{
    /// <summary>
    /// This is used keep necessary items in memory for quick access.
    /// Items are cached when certain methods are called in certain order.
    /// Operation that modify folders clears related caches.
    /// </summary>
    public class DriveItemCacheService
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private static readonly MemoryCache _memoryCache = MemoryCache.Default;
        /// <summary>
        /// Entries expire five seconds after being set, whether or not they are read in between.
        /// </summary>
        private static readonly TimeSpan _expiration = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Serializes adds and clears; lookups in GetDriveItemWithCache enumerate the cache without
        /// taking it.
        /// </summary>
        private static readonly Object _lock = new Object();
        private static readonly char _keyDelimiter = '/';
        
        private static string BuildCachePart(string driveId, string itemId)
        {
            return $"{driveId}{_keyDelimiter}{itemId}";
        }

        public static string GetCacheKey(string driveId, string itemId, string[] requestExtensions)
        {
            var sortedExtensions = requestExtensions == null
                ? string.Empty
                : string.Join(_keyDelimiter.ToString(), requestExtensions.OrderBy(x => x));
            // Example: drive "d", item "i", extensions ["thumbnails","children"] gives
            // "d/i/children/thumbnails"; null extensions give "d/i/", trimmed to "d/i".
            return $"{BuildCachePart(driveId, itemId)}{_keyDelimiter}{sortedExtensions}".TrimEnd(_keyDelimiter);
        }

        private static bool VerifyCacheExtensions(string key, string[] requestExtensions)
        {
            // With no extensions requested, any cached entry for the item is good enough.
            if (requestExtensions == null || !requestExtensions.Any()) return true;

            string[] parts = key.Split(_keyDelimiter);
            // The first two parts are the drive and item ids; the rest are the cached extensions,
            // so "d/i/children" satisfies ["children"] but not ["children","thumbnails"].
            var cachedExtensions = parts.Skip(2).ToList();
            return requestExtensions.All(requestedExtension => cachedExtensions.Contains(requestedExtension));
        }

        /// <summary>
        /// Adds graph items cache with a predefined name.
        /// </summary>
        public void AddOrUpdateCache(List<DriveItem> driveItems, string driveId, string[] requestExtensions)
        {
            // The absolute expiry is computed once, so the whole batch expires together.
            var cachePolicy = new CacheItemPolicy
            {
                AbsoluteExpiration = DateTime.Now.Add(_expiration)
            };
            lock (_lock)
            {
                driveItems.ForEach(item =>
                {
                    var cacheKey = GetCacheKey(driveId, item.Id, requestExtensions);
                    _memoryCache.Set(cacheKey, item, cachePolicy);
                });
            }
        }

        /// <summary>
        /// Clears cache for a specific drive item.
        /// </summary>
        public void ClearCache(string driveId, string itemId)
        {
            lock (_lock)
            {
                string keyPrefix = BuildCachePart(driveId, itemId);
                foreach (var cacheEntry in _memoryCache)
                {
                    // Prefix matching drops the item's entries under every extension set.
                    if (cacheEntry.Key.StartsWith(keyPrefix))
                    {
                        _memoryCache.Remove(cacheEntry.Key);
                    }
                }
            }
        }

        /// <summary>
        /// This gets drive item with the requested extensions cached and checks value in cache first before making graph call.
        /// </summary>
        public async Task<DriveItem> GetDriveItemWithCache(GraphServiceClient graphClient, string driveId,
            string itemId, params string[] requestExtensions)
        {
            var searchStr = BuildCachePart(driveId, itemId);
            foreach (var keyValue in _memoryCache)
            {
                // A key equal to the prefix or continuing with '/' belongs to this item; the first
                // one whose extensions cover the request is returned.
                if ((keyValue.Key == searchStr || keyValue.Key.StartsWith(searchStr + _keyDelimiter)) && VerifyCacheExtensions(keyValue.Key, requestExtensions))
                {
                    return (DriveItem)keyValue.Value;
                }
            }

            var item = await graphClient.Drives[driveId].Items[itemId].GetAsync(config =>
            {
                if (requestExtensions != null && requestExtensions.Any())
                {
                    config.QueryParameters.Expand = requestExtensions;
                }
            });

            if (item.Children != null)
            {
                // Children are cached with no extensions, so a later plain lookup of a child can
                // be served from cache.
                AddOrUpdateCache(item.Children, driveId, null);
            }

            // Keyed with the requested extensions, so later calls asking for a subset of them
            // reuse this entry.
            AddOrUpdateCache(new List<DriveItem>(){ item }, driveId, requestExtensions);

            return item;
        }
    }
}
