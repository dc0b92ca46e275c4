using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Lornetec.Dms;
using Lornetec.Dms.SharePoint;
using Lornetec.FileManager;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Search.Query;

namespace Lornetec.Dms.SharePoint.FileManager
{
	public partial class SharePointFileProvider : IFileManagerFileProvider
	{
		public async Task<IFileManagerResult> RenameItem(IItemLocator locator, string name)
		{
			log.Info("Renaming item in " + string.Join("/", locator.Path) + " to: " + name);

			string accountId = ResolveAccountFromLocator(locator);

			try
			{
				if (!IsPlainItem(locator))
				{
					return new FailureResult(500, "Cannot rename this item.");
				}
				if (string.IsNullOrEmpty(name))
				{
					return new FailureResult(500, "Name cannot be empty.");
				}

				(string driveId, string itemId) = GetDriveAndItemIds(locator);

				// The drive and item ids are equal when the locator points at the drive itself,
				// and a drive root cannot be renamed.
				if (driveId == itemId)
				{
					return new FailureResult(500, "Cannot rename this item.");
				}

				using GraphServiceClient graphClient = await sharePointService.GetGraphClient(false, false, accountId);

				DriveItem renameData = new()
				{
					Name = name
				};

				DriveItem updatedItem = await graphClient.Drives[driveId].Items[itemId].PatchAsync(renameData);

				// Both the old parent listing and the item's own cache entry are cleared, so the
				// next read shows the new name.
				if (!string.IsNullOrEmpty(updatedItem?.ParentReference?.Id))
				{
					driveItemCache.ClearCache(driveId, updatedItem.ParentReference.Id);
				}
				if (!string.IsNullOrEmpty(updatedItem?.Id))
				{
					driveItemCache.ClearCache(driveId, updatedItem.Id);
				}

				// The item is read again through the original locator; this works because a rename
				// keeps the item id.
				object updateInfo = await GetItemDetails(graphClient, locator);

				return new SuccessResult(updateInfo);
			}
			catch (Lornetec.Dms.SharePoint.Resolution.AuthRequiredException ex)
			{
				log.Error($"SharePoint auth not available: {ex.Reason} {ex.Message}", ex);
				// Auth failures map to 401 so the caller can ask for sign-in. Every other error
				// comes back as 500 with its message.
				return new FailureResult(401, GetAuthMessage(ex));
			}
			catch (Exception ex)
			{
				return new FailureResult(500, ex.Message);
			}
		}

		/// <summary>
		/// Resolves missing element id's in resource locators. Extends current locator with new elements and returns new locator.
		/// This may happen when the locator is generated with the SharePoint path.
		/// </summary>
		/// <param name="locator">A possibly incomplete resource locator.</param>
		/// <returns>A FileManagerLocator with all required ids.</returns>
		public async Task<IItemLocator> ResolveMissingElementsOfLocatorPath(IItemLocator locator)
		{
			log.Info("Resolving missing elements of locator path: " + string.Join("/", locator.Path));

			string accountId = ResolveAccountFromLocator(locator);

			try
			{
				using var graphClient = await sharePointService.GetGraphClient(false, false, accountId);
				(string driveId, string itemId) = GetDriveAndItemIds(locator);

				// A locator with no MISSING segment is returned as is, but only after the Graph
				// client and ids have been obtained.
				if (!locator.Path.Contains("MISSING"))
					return locator;

				// Keep the valid already-resolved prefix and replace MISSING suffix.
				List<string> prefix = locator.Path.TakeWhile(t => t != "MISSING").ToList();
				List<string> missing = new();

				// Walk from the locator's item up until we hit the drive root,
				// i.e. a DriveItem whose parent has no Id or whose parent equals the drive id.
				string current = itemId;
				int hops = 0;
				// The 500-hop cap stops a cyclic or very deep parent chain from looping forever;
				// reaching it throws instead of returning a partial path.
				while (hops < 500)
				{
					// The cache read also serves later walks; each hop costs at most one Graph
					// call when the item is not cached.
					DriveItem item = await driveItemCache.GetDriveItemWithCache(graphClient, driveId, current);
					string parentId = item.ParentReference.Id;
					// A null parent id or a parent equal to the drive id marks the drive root,
					// which is never added to the path.
					if (parentId == null || parentId == driveId)
						break;
					// Ids are collected child first, so the list is reversed before it is joined
					// to the prefix.
					missing.Add(current);
					current = parentId;
					hops++;
				}
				if (hops >= 500)
				{
					throw new InvalidOperationException($"ResolveMissingElementsOfLocatorPath exceeded {500} parent hops; aborting to avoid infinite loop.");
				}
				missing.Reverse();
				return new ItemLocator(prefix.Concat(missing).ToList());
			}
			catch (Exception ex)
			{
				// Every failure, including auth errors, is wrapped so callers see a single
				// exception type.
				throw new SharePointServiceException("Failed to resolve locator path: " + ex.Message, ex);
			}
		}

		/// <summary>
		/// Runs one page of a site search by title prefix and collects the new sites found on it.
		/// </summary>
		private static async Task<PageAccumulator> SearchSitesPageAsync(
			GraphServiceClient graphClient,
			HashSet<string> alreadySeen,
			string searchQuery,
			int from,
			IReadOnlyList<string> prefixSegments)
		{
			const int pageSize = 20;
			PageAccumulator page = new();

			// Ids from earlier pages are copied into this page's set, so a site returned again at
			// a shifted offset is skipped. The caller's set is never changed here.
			if (alreadySeen != null)
			{
				foreach (string seenId in alreadySeen)
				{
					page.GetSeenIds().Add(seenId);
				}
			}

			log.Info($"Searching for sites matching '{searchQuery}' from={from} size={pageSize}");

			QueryPostRequestBody requestBody = new QueryPostRequestBody
			{
				Requests = new List<SearchRequest>
				{
					new SearchRequest
					{
						// The trailing * makes this a title prefix match. For example, "fin"
						// becomes "Title:fin*".
						EntityTypes = new List<EntityType?> { EntityType.Site },
						Query = new SearchQuery { QueryString = $"Title:{searchQuery}*" },
						From = from,
						Size = pageSize,
						SortProperties = new List<SortProperty>
						{
							new SortProperty
							{
								// A fixed ascending sort keeps offset paging stable between calls.
								Name = "CreatedDateTime",
								IsDescending = false
							}
						}
					}
				}
			};

			QueryPostResponse searchResponse;
			try
			{
				searchResponse = await RetryHelper.ExecuteWithRetryAsync(async () =>
					await graphClient.Search.Query.PostAsQueryPostResponseAsync(requestBody));
			}
			catch (ServiceException ex)
			{
				log.Warn($"Graph search call failed at from={from}: {ex.Message}");
				throw;
			}
			catch (TaskCanceledException ex)
			{
				log.Warn($"Graph search timed out at from={from}: {ex.Message}");
				throw;
			}
			catch (Exception ex)
			{
				log.Warn($"Graph search threw at from={from}: {ex.Message}");
				throw;
			}

			if (searchResponse?.Value == null || !searchResponse.Value.Any())
			{
				return page;
			}

			List<SearchHitsContainer> hitsContainers = searchResponse.Value
				.Where(r => r.HitsContainers != null)
				.SelectMany(r => r.HitsContainers)
				.Where(h => h.Hits != null)
				.ToList();
			List<SearchHit> allHits = hitsContainers.SelectMany(h => h.Hits).Where(h => h.Resource != null).ToList();
			// MoreResultsAvailable on any container decides whether a next page exists, even when
			// every hit on this page was a duplicate.
			bool lastPageFull = hitsContainers.Any(h => h.MoreResultsAvailable == true);

			// Process hits and check for duplicates
			foreach (SearchHit hit in allHits)
			{
				if (hit.Resource is not Site site || string.IsNullOrEmpty(site.Id))
					continue;

				// HashSet.Add returns false for an id already seen, which drops the duplicate.
				if (!page.GetSeenIds().Add(site.Id))
				{
					continue;
				}

				List<string> combinedPath;
				if (prefixSegments != null && prefixSegments.Count > 0)
				{
					combinedPath = ExtendPrefix(prefixSegments, "SITE|" + site.Id);
				}
				else
				{
					combinedPath = new List<string> { "SITE|" + site.Id };
				}

				ItemLocator folder = new(combinedPath);
				page.GetLocators().Add(folder);
				page.GetItems().Add(new FolderDetails
				{
					Kind = EFolderDetailsKind.Folder,
					Id = "SITE|" + site.Id,
					DisplayName = site.DisplayName ?? site.Name ?? "",
					Locator = folder,
					SubKind = EFolderDetailsSubKind.Collection
				});
			}

			// The offset moves by the raw hit count, duplicates included, because Graph counts
			// them in its own offsets. For example, from=20 with 20 hits gives from=40.
			int nextFrom = from + allHits.Count;

			// With no marker the caller treats this page as the last one.
			if (lastPageFull && allHits.Count > 0)
			{
				page.Marker = $"{"from="}{nextFrom}";
			}

			log.Info($"Page from={from} returned {allHits.Count} hits, {page.GetLocators().Count} new, nextToken={page.Marker ?? "<end>"}");
			return page;
		}

        private static async Task<List<ItemLocator>> ApplySiteNameFilterAsync(List<Site> sites, string searchQuery, IReadOnlyList<string> prefixSegments)
		{
			log.Info($"Filtering {sites.Count} sites by name for query: {searchQuery}");
			List<ItemLocator> filteredSites = new();
			// Both sides are lower-cased with the invariant culture, so the match ignores case the
			// same way on every machine. An empty query matches every site.
			string query = searchQuery.ToLowerInvariant();

			// Name filter: find sites where either Name or DisplayName contains the query
			foreach (Site site in sites)
			{
				// A null Name or DisplayName becomes an empty string, so it matches only an empty
				// query.
				string siteName = site.Name?.ToLowerInvariant() ?? "";
				string siteDisplayName = site.DisplayName?.ToLowerInvariant() ?? "";

				if (siteName.Contains(query) || siteDisplayName.Contains(query))
				{
					log.Info($"Found matching site: \"{site.DisplayName}\" (Name: \"{site.Name}\")");

					// Build a ItemLocator for this site
					List<string> sitePath;
					if (prefixSegments != null && prefixSegments.Count > 0)
					{
						sitePath = ExtendPrefix(prefixSegments, "SITE|" + site.Id);
					}
					else
					{
						sitePath = new List<string> { "SITE|" + site.Id };
					}

					ItemLocator siteItemLocator = new(sitePath);
					filteredSites.Add(siteItemLocator);
				}
			}

			log.Info($"Found {filteredSites.Count} sites matching query by name filter: {searchQuery}");
			return filteredSites;
		}
		
		/// <summary>
		/// Executes a search within a single drive.
		/// </summary>
		/// <param name="driveId">The drive to search.</param>
		/// <param name="searchQuery">The search query with metadata parameters.</param>
		/// <param name="graphClient">The Graph client with appropriate permissions.</param>
		/// <param name="isRootLevelSearch">Whether this is a root level search (lacking parent).</param>
		/// <param name="ignoreErrors">Whether to skip the drive when access is denied or it is not found.</param>
		/// <returns>A list of drive items found in the drive.</returns>
		private static async Task<List<DriveItem>> SearchDriveAsync(
			string driveId,
			string searchQuery,
			GraphServiceClient graphClient,
			bool isRootLevelSearch,
			bool ignoreErrors)
		{
			List<DriveItem> allSearchCandidates = new();

			try
			{
				await RetryHelper.ExecuteWithRetryAsync<object>(async () =>
				{
					allSearchCandidates.Clear();
					var search = graphClient.Drives[driveId].SearchWithQ(searchQuery);
					// Every result page is read, following each page's next link.
					await foreach (var item in Graph.PagedAsyncEnumerable.EnumerateAsync(
									   (nextLink, cancellationToken) => (nextLink == null ? search : search.WithUrl(nextLink)).GetAsync(cancellationToken: cancellationToken),
									   page => page.Value,
									   page => page.OdataNextLink))
					{
						allSearchCandidates.Add(item);
					}
					// The lambda returns null only so that it fits the generic retry helper.
					return null;
				}, maxAttempts: ignoreErrors ? 1 : 2);
			}
			catch (Microsoft.Graph.Models.ODataErrors.ODataError ex)
			when (ignoreErrors && (ex.ResponseStatusCode == 403 || ex.ResponseStatusCode == 404))
			{
				// Only skip the recognized soft-error codes under ignoreErrors; anything else propagates.
				log.Info($"Skipping drive {driveId} ({ex.ResponseStatusCode}): {ex.Message}");
				// A 403 or 404 under ignoreErrors yields an empty list, so one denied or missing
				// drive does not stop a search across several drives.
				return new List<DriveItem>();
			}
			catch (Exception ex)
			{
				log.Error($"Error searching drive {driveId}: {ex.Message}");
				throw;
			}

			return allSearchCandidates;
		}
	}
}
