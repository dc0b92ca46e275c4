/*
 * Wraps SharePoint access through Microsoft Graph behind ISharePointService. An auth coordinator
 * supplies tokens and accounts, a resolver turns URLs, list items and drive ids into file
 * descriptors, and a factory builds short-lived GraphServiceClient instances that each method
 * disposes in a finally block. A descriptor carries either a drive/item locator or a share-URL
 * locator, and each file lookup branches on it to pick the drives or shares endpoint. Downloads
 * stream into a uniquely named temp file that then replaces the target, optionally fetching a
 * pinned version; uploads go through a Graph upload session. A volatile cached username follows
 * the coordinator's accounts via an event, a background refresh, sign-in and sign-out.
 */
using System.Net.Http;

using log4net;
using Microsoft.Graph;
using Microsoft.Graph.Drives.Item.Items.Item.CreateUploadSession;
using Microsoft.Graph.Models;

using Lornetec.Dms.InputFile;
using Lornetec.Dms.SharePoint.Graph;
using Lornetec.Dms.SharePoint.Resolution;
using Lornetec.Dms.SharePoint.Adapters;
using Lornetec.Dms.SharePoint.Auth;
using Lornetec.Identity;
using IAuthCoordinator = Lornetec.Identity.IAuthCoordinator;
using AccountInfo = Lornetec.Identity.AccountInfo;
using AuthFailureReason = Lornetec.Identity.AuthFailureReason;
using AuthResult = Lornetec.Identity.AuthResult;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.Dms.SharePoint
{
	public class SharePointService : ISharePointService
	{
		/// <summary>
		/// Applied with CancelAfter to a token linked to the caller's, so a download stops at this
		/// limit even if the caller never cancels.
		/// </summary>
		private static readonly TimeSpan DownloadTimeout = TimeSpan.FromMinutes(5);

		// Bounds the whole upload as one unit: creating the upload session and
		// streaming every byte.
		private static readonly TimeSpan UploadTimeout = TimeSpan.FromMinutes(10);

		private static readonly ILog LOGGER = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private readonly IAuthCoordinator _auth;
		private readonly IFileResolver _resolver;
		private readonly IGraphClientFactory _graphFactory;

		/// <summary>
		/// Written from the AccountsChanged handler, the background refresh, Authorize and
		/// ClearTokenCache, possibly on different threads; volatile makes each read see the latest
		/// write. It stays null until a refresh finds exactly one account.
		/// </summary>
		private volatile string _currentUsername;

		public string CurrentUsername => _currentUsername;

		public SharePointService(
			IAuthCoordinator auth,
			IFileResolver resolver,
			IGraphClientFactory graphFactory)
		{
			_auth = auth;
			_resolver = resolver;
			_graphFactory = graphFactory;

			// Keeps the cached username in step with later account changes; the handler's second
			// parameter is the event args carrying the new account list.
			_auth.AccountsChanged += (_, __) => _currentUsername = MostRecentUsername(__.Accounts);
			// Fire-and-forget initial fill so the constructor does not wait on the coordinator;
			// failures are logged inside and the cache stays null.
			_ = RefreshUsernameCacheAsync();
		}

		/// <summary>
		/// Nothing awaits this task, so any exception is logged as a warning and swallowed here
		/// rather than going unobserved.
		/// </summary>
		private async Task RefreshUsernameCacheAsync()
		{
			try
			{
				var accounts = await _auth.GetAccountsAsync(CancellationToken.None).ConfigureAwait(false);
				_currentUsername = MostRecentUsername(accounts);
			}
			catch (Exception ex)
			{
				LOGGER.Warn("SharePoint cached-username refresh failed", ex);
			}
		}

		/// <summary>
		/// Returns a username only when exactly one account is known; zero accounts, two or more,
		/// or an empty username all yield null, so two signed-in accounts leave CurrentUsername
		/// null.
		/// </summary>
		private static string MostRecentUsername(IReadOnlyList<AccountInfo> accounts)
		{
			if (accounts.Count != 1)
				return null;

			var u = accounts[0].Username;
			return string.IsNullOrEmpty(u) ? null : u;
		}

		public async Task<ISharePointResponse> Authorize(bool isBackgroundJob = false, IntPtr parentWindowHandle = default(IntPtr), CancellationToken ct = default)
		{
			// allowInteractive is always true here, so Authorize may show a sign-in window;
			// userInitiated is true only when the call is not a background job.
			var context = CreateAuthContext(
				isUserInitiated: isBackgroundJob,
				allowInteractive: true,
				userInitiated: !isBackgroundJob,
				parentWindowHandle: parentWindowHandle);

			var result = await _auth.AcquireAsync(SharePointScopes.Default, context, ct).ConfigureAwait(false);

			// Only a successful sign-in re-reads the accounts; cancelled or failed attempts leave
			// the cached username as it was.
			if (result is Result<AuthResult, AuthFailureReason>.Success)
			{
				var accounts = await _auth.GetAccountsAsync(CancellationToken.None).ConfigureAwait(false);
				_currentUsername = MostRecentUsername(accounts);
			}

			// An unrecognised result type is reported as a failure response rather than thrown.
			switch (result)
			{
				case Result<AuthResult, AuthFailureReason>.Success:
					return SharePointResponses.Success();
				case Result<AuthResult, AuthFailureReason>.CancelledResult:
					return SharePointResponses.Cancelled();
				case Result<AuthResult, AuthFailureReason>.Failure f:
					return SharePointResponses.Failure(f.Message);
				default:
					return SharePointResponses.Failure("Unknown auth result");
			}
		}

		public async Task<ISharePointResponse> ClearTokenCache()
		{
			var result = await _auth.SignOutAsync(null, CancellationToken.None).ConfigureAwait(false);
			// The cache is cleared unless sign-out failed; a cancelled sign-out also clears it
			// and, since only Failure maps to a failure response, reports success.
			if (!(result is Result<bool, AuthFailureReason>.Failure))
				_currentUsername = null;

			return (result as Result<bool, AuthFailureReason>.Failure) is Result<bool, AuthFailureReason>.Failure f
				? SharePointResponses.Failure(f.Message)
				: SharePointResponses.Success();
		}

		/// <summary>
		/// Returns a new client that the caller owns and must dispose; creation ignores
		/// cancellation, and callers treat a null client as missing authentication.
		/// </summary>
		public async Task<Microsoft.Graph.GraphServiceClient> GetGraphClient(
			bool forceInteractiveAuth,
			bool isBackgroundJob = false,
			string preferredAccountHomeId = null)
		{
			var context = CreateAuthContext(
				isUserInitiated: isBackgroundJob,
				allowInteractive: forceInteractiveAuth,
				preferredAccountHomeId: preferredAccountHomeId);

			return await _graphFactory.CreateAsync(context, CancellationToken.None).ConfigureAwait(false);
		}

		public Task<ISharePointResponse<SharePointFileDescriptor>> SelectFile()
			=> Task.FromResult<ISharePointResponse<SharePointFileDescriptor>>(
				SharePointResponses.Failure<SharePointFileDescriptor>("Not implemented"));

		public Task<ISharePointResponse<IEnumerable<SharePointFileDescriptor>>> SelectFiles()
			=> Task.FromResult<ISharePointResponse<IEnumerable<SharePointFileDescriptor>>>(
				SharePointResponses.Failure<IEnumerable<SharePointFileDescriptor>>("Not implemented"));

		/// <summary>
		/// A cancelled resolution returns null instead of throwing; a failure becomes
		/// SharePointServiceException carrying the resolver's message and cause.
		/// </summary>
		public async Task<IInputFile> ResolveSharepointUrl(string url)
		{
			var context = CreateAuthContext();

			var result = await _resolver.ResolveAsync(
				url, context, CancellationToken.None).ConfigureAwait(false);

			return result switch
			{
				Result<ResolvedFile, ResolutionFailureReason>.Success s
					=> ToInputFile(s.Value),
				Result<ResolvedFile, ResolutionFailureReason>.CancelledResult
					=> null,
				Result<ResolvedFile, ResolutionFailureReason>.Failure f
					=> throw new SharePointServiceException(f.Message, f.Cause),
				_ => throw new SharePointServiceException(
					"Could not resolve SharePoint file")
			};
		}

		/// <summary>
		/// Same outcome mapping as ResolveSharepointUrl, for a list URL plus item id.
		/// </summary>
		public async Task<IInputFile> ResolveFromListUrlAndItemId(string listUrl, string listItemId)
		{
			var context = CreateAuthContext();

			var result = await _resolver.ResolveFromListItemAsync(
				listUrl, listItemId, context, CancellationToken.None)
				.ConfigureAwait(false);

			return result switch
			{
				Result<ResolvedFile, ResolutionFailureReason>.Success s
					=> ToInputFile(s.Value),
				Result<ResolvedFile, ResolutionFailureReason>.CancelledResult
					=> null,
				Result<ResolvedFile, ResolutionFailureReason>.Failure f
					=> throw new SharePointServiceException(f.Message, f.Cause),
				_ => throw new SharePointServiceException(
					"Could not resolve SharePoint list item")
			};
		}

		/// <summary>
		/// A result with neither a drive id nor an item id but with a local path is a file already
		/// on disk and becomes a local descriptor; every other result, including one with no ids
		/// and no path, goes through ToDescriptor.
		/// </summary>
		private static IInputFile ToInputFile(ResolvedFile value)
		{
			if (string.IsNullOrEmpty(value.DriveId)
				&& string.IsNullOrEmpty(value.ItemId)
				&& !string.IsNullOrEmpty(value.LocalPath))
			{
				return new SharePointLocalFileDescriptor(value.LocalPath);
			}

			return ToDescriptor(value);
		}

		public async Task<SharePointFileDescriptor> ResolveFromDriveIds(
			string driveId,
			string driveItemId,
			string versionId,
			string preferredAccountHomeId = null)
		{
			// Never allows an interactive prompt, so this can run without a window; the preferred
			// account is passed through in the auth context.
			var context = CreateAuthContext(
				isUserInitiated: false,
				allowInteractive: false,
				preferredAccountHomeId: preferredAccountHomeId);

			var result = await _resolver.ResolveFromDriveIdsAsync(
				driveId, driveItemId, versionId, context, CancellationToken.None)
				.ConfigureAwait(false);

			// On success the caller's versionId and account take precedence over the resolved ones
			// inside ToDescriptor.
			return result switch
			{
				Result<ResolvedFile, ResolutionFailureReason>.Success s
					=> ToDescriptor(s.Value, versionId: versionId, owningHomeAccountId: preferredAccountHomeId),
				Result<ResolvedFile, ResolutionFailureReason>.CancelledResult
					=> null,
				Result<ResolvedFile, ResolutionFailureReason>.Failure f
					=> throw new SharePointServiceException(f.Message, f.Cause),
				_ => throw new SharePointServiceException(
					"Could not resolve SharePoint drive item")
			};
		}

		private static SharePointFileDescriptor ToDescriptor(
			ResolvedFile value,
			string versionId = null,
			string owningHomeAccountId = null)
		{
			var fileName = FileName.Parse(value.DisplayName);

			// Uses a drive/item locator only when both ids are present; if either is missing it
			// falls back to the web URL, so WebUrl must be non-null then, as it must for dmsLink
			// below.
			ISharePointFileLocator locator =
				string.IsNullOrEmpty(value.DriveId) || string.IsNullOrEmpty(value.ItemId)
				? new UrlLocator(value.WebUrl.AbsoluteUri)
                : new DriveLocator(value.DriveId, value.ItemId);

			// Explicit arguments win over resolved values: with versionId null and a resolved
			// VersionId of 4.0, the descriptor gets 4.0.
			var effectiveVersionId = versionId ?? value.VersionId;
			var effectiveOwningHomeAccountId = owningHomeAccountId ?? value.OwningHomeAccountId;

			var descriptor = new SharePointFileDescriptor(
				fileName,
				locator,
				fileVersionId: effectiveVersionId,
				dmsLink: value.WebUrl.AbsoluteUri,
				owningHomeAccountId: effectiveOwningHomeAccountId);

			// With no version from either source the descriptor is returned as constructed.
			if (effectiveVersionId != null)
			{
				descriptor = descriptor.With(
					effectiveVersionId);
			}

			return descriptor;
		}

		public async Task<(string SiteId, string DriveId, string ItemId)> GetDriveItemPathDetails(
			SharePointFileDescriptor fileDescriptor,
			string preferredAccountHomeId = null)
		{
			// An explicit preferred account overrides the descriptor's owning account; when both
			// are null no preference is passed.
			var client = await GetGraphClient(
				false,
				false,
				preferredAccountHomeId ?? fileDescriptor?.OwningHomeAccountId)
				.ConfigureAwait(false);

			try
			{
				// Thrown inside the try so the finally still runs; with a null client there is
				// nothing to dispose.
				if (client == null)
				{
					throw new SharePointServiceException(
						"SharePoint authentication not available. Please sign in to SharePoint in Settings.");
				}

				var item = await ResolveDriveItem(client, fileDescriptor, CancellationToken.None).ConfigureAwait(false);
				// A missing parent reference or id becomes an empty string, so callers always
				// receive three non-null strings.
				return (
					item.ParentReference?.SiteId ?? string.Empty,
					item.ParentReference?.DriveId ?? string.Empty,
					item.Id ?? string.Empty
				);
			}
			finally
			{
				client?.Dispose();
			}
		}

		public async Task<DateTimeOffset?> GetDocumentModificationDate(
			SharePointFileDescriptor fileDescriptor,
			CancellationToken cancellationToken = default)
		{
			var client = await GetGraphClient(false, false, fileDescriptor?.OwningHomeAccountId)
				.ConfigureAwait(false);

			try
			{
				if (client == null)
				{
					throw new SharePointServiceException(
						"SharePoint authentication not available. Please sign in to SharePoint in Settings.");
				}

				// Only this request honours cancellationToken; client creation above ignores it.
				var item = await ResolveDriveItem(client, fileDescriptor, cancellationToken)
					.ConfigureAwait(false);
				// Null when Graph returns no modification time for the item.
				return item.LastModifiedDateTime;
			}
			finally
			{
				client?.Dispose();
			}
		}

		/// <summary>
		/// Loads the item either by drive and item id or by turning the share URL into a sharing
		/// token for the shares endpoint; a null response is reported as file not found and any
		/// other locator type is rejected.
		/// </summary>
		private static async Task<Microsoft.Graph.Models.DriveItem> ResolveDriveItem(
			GraphServiceClient client,
			SharePointFileDescriptor fd,
			CancellationToken ct)
		{
			switch (fd.FileLocator)
			{
				case DriveLocator loc:
					return await client.Drives[loc.DriveId]
						.Items[loc.DriveItemId]
						.GetAsync(cancellationToken: ct)
						.ConfigureAwait(false) ?? throw new SharePointServiceException("File not found");

				case UrlLocator url:
					return await client.Shares[GraphShareResolver.ToSharingToken(url.Url)]
						.DriveItem
						.GetAsync(cancellationToken: ct)
						.ConfigureAwait(false) ?? throw new SharePointServiceException("File not found");

				default:
					throw new SharePointServiceException(
						"Unknown SharePoint file locator type");
			}
		}

		public async Task<ISharePointResponse> GetVersionInfo(SharePointFileDescriptor fileDescriptor)
		{
			ArgumentNullException.ThrowIfNull(fileDescriptor, nameof(fileDescriptor));

			// Cancellation propagates to the caller; every other exception, including
			// SharePointServiceException from the lookups, becomes a failure response carrying its
			// message.
			try
			{
				var client = await GetGraphClient(
					false,
					false,
					fileDescriptor.OwningHomeAccountId)
					.ConfigureAwait(false);

				try
				{
					if (client == null)
					{
						return SharePointResponses.Failure(
							"SharePoint authentication not available. Please sign in to SharePoint in Settings.");
					}

					var versions = await GetFileVersionDescriptors(client, fileDescriptor).ConfigureAwait(false);

					// The version descriptors are returned as the response payload.
					return SharePointResponses.Success<IEnumerable<SharePointFileDescriptor>>(versions);
				}
				finally
				{
					client?.Dispose();
				}
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				LOGGER.Warn($"GetVersionInfo failed: {ex.Message}");
				return SharePointResponses.Failure(ex.Message);
			}
		}

		private static async Task<IEnumerable<SharePointFileDescriptor>> GetFileVersionDescriptors(
			GraphServiceClient client,
			SharePointFileDescriptor fileDescriptor)
		{
			LOGGER.Info("Fetching version information for SharePoint file");

			List<DriveItemVersion> versions;

			switch (fileDescriptor.FileLocator)
			{
				case DriveLocator locator:
					versions = await GetFileVersionsAsync(
						client,
						locator.DriveId,
						locator.DriveItemId).ConfigureAwait(false);
					break;

				case UrlLocator urlLocator:
				{
					// No request in this method passes a cancellation token.
					var driveItem = await client
						.Shares[GraphShareResolver.ToSharingToken(urlLocator.Url)]
						.DriveItem
						.GetAsync()
						.ConfigureAwait(false);

					// Starts with any versions embedded in the shared item, empty if none, then
					// replaces them with the full paged listing whenever the item's drive id and
					// id are both known.
					versions = driveItem?.Versions
						?.ToList() ?? new List<DriveItemVersion>();

					var driveId = driveItem?.ParentReference?.DriveId;
					var itemId = driveItem?.Id;

					if (driveId != null && itemId != null)
					{
						versions = await GetFileVersionsAsync(
							client,
							driveId,
							itemId).ConfigureAwait(false);
					}
					break;
				}

				default:
					throw new SharePointServiceException(
						"Unknown SharePoint file locator type");
			}

			// Each version becomes a copy of the descriptor with the version id (empty if
			// missing), its last-modified time in round-trip ISO 8601 form and the modifier's
			// display name; the last two may be null.
			return versions.Select(v => fileDescriptor.With(
				v.Id ?? string.Empty,
				v.LastModifiedDateTime?.ToString("o"),
				v.LastModifiedBy?.User?.DisplayName)
			).ToList();
		}

		public async Task<ISharePointResponse> DownloadFile(
			SharePointFileDescriptor fileDescriptor,
			string outputFile,
			bool isUserInitiated = false,
			CancellationToken cancellationToken = default)
		{
			ArgumentNullException.ThrowIfNull(fileDescriptor, nameof(fileDescriptor));
			ArgumentException.ThrowIfNullOrWhiteSpace(outputFile, nameof(outputFile));

			// The caller's token still cancels the download; the linked source also
			// bounds the whole download by DownloadTimeout.
			using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
			linkedCts.CancelAfter(DownloadTimeout);
			var ct = linkedCts.Token;

			try
			{
				LOGGER.Info($"Downloading SharePoint file (user-initiated: {isUserInitiated})");

				// Interactive sign-in is allowed only for user-initiated downloads, and the file's
				// owning account is preferred.
				var context = CreateAuthContext(
					isUserInitiated: !isUserInitiated,
					allowInteractive: isUserInitiated,
					preferredAccountHomeId: fileDescriptor.OwningHomeAccountId);

				// The linked token is passed here as well as to the transfer, so the caller's
				// cancellation and DownloadTimeout reach client creation too.
				var client = await _graphFactory.CreateAsync(context, ct).ConfigureAwait(false);

				try
				{
					if (client == null)
					{
						return SharePointResponses.Failure(
							"SharePoint authentication not available. Please sign in to SharePoint in Settings.");
					}

					return await DownloadFileAsync(client, fileDescriptor, outputFile, ct).ConfigureAwait(false);
				}
				finally
				{
					client?.Dispose();
				}
			}
			catch (OperationCanceledException)
			{
				// Cancellation, including DownloadTimeout firing, propagates instead of becoming a
				// failure response.
				throw;
			}
			catch (Exception ex)
			{
				LOGGER.Warn($"DownloadFile failed: {ex.Message}");
				return SharePointResponses.Failure(ex.Message);
			}
		}

		private static async Task<ISharePointResponse> DownloadFileAsync(
			GraphServiceClient client,
			SharePointFileDescriptor fd,
			string outputFile,
			CancellationToken ct)
		{
			// The item is fetched first on every path: it supplies the download URL and, for share
			// links, the drive and item ids.
			var driveItem = await ResolveDriveItem(client, fd, ct).ConfigureAwait(false);

			// A unique sibling temp name such as report.docx.dl-<32 hex digits>.tmp keeps
			// concurrent downloads of one target apart and leaves outputFile untouched until the
			// copy completes.
			var partialFile = outputFile + ".dl-" + Guid.NewGuid().ToString("N") + ".tmp";

			try
			{
				// A pinned version is checked against the full history: if it is the latest by
				// VersionComparer, control falls through to the latest-content paths below;
				// otherwise that version's own content endpoint is used.
				if (fd.FileVersionId != null)
				{
					var resolvedLocator = await ResolveDriveAndItemIds(client, fd, driveItem, ct).ConfigureAwait(false);

					var versions = resolvedLocator != null
						? await GetFileVersionsAsync(client, resolvedLocator.Value.driveId, resolvedLocator.Value.itemId, ct).ConfigureAwait(false)
						: new List<DriveItemVersion>();

					var requestedVersion = versions.FirstOrDefault(v => v.Id == fd.FileVersionId);
					var latestVersionId = versions
						.Select(v => v.Id)
						.OrderByDescending(id => id, SharePointFileVersionsProvider.VersionComparer)
						.FirstOrDefault();

					// Example: with history 1.0, 2.0 and 3.0 and the comparer ranking 3.0 highest,
					// a pin of 3.0 skips this block and a pin of 2.0 enters it. An empty history
					// gives a null latest id, so any pin enters and then fails the
					// requested-version check.
					if (!(latestVersionId is not null && latestVersionId == fd.FileVersionId))
					{
						if (requestedVersion == null)
						{
							throw new SharePointServiceException(
								$"Requested SharePoint file version '{fd.FileVersionId}' was not found in the version history. The pin may be stale; refresh the file selection and try again.");
						}

						if (resolvedLocator is null)
						{
							throw new SharePointServiceException(
								"Could not resolve the SharePoint drive/item ids needed to download a specific version. Reopen the file via the picker and try again.");
						}

						using (var contentStream = await client
							.Drives[resolvedLocator.Value.driveId]
							.Items[resolvedLocator.Value.itemId]
							.Versions[fd.FileVersionId]
							.Content
							.GetAsync(cancellationToken: ct)
							.ConfigureAwait(false))
						{
							// The file stream is closed before AtomicReplace so the temp file is
							// complete and no longer held open when it replaces outputFile.
							await using (var destinationStream = File.Create(partialFile))
							{
								await contentStream.CopyToAsync(destinationStream, ct).ConfigureAwait(false);
							}
						}

						SharePointFileTransport.AtomicReplace(partialFile, outputFile);

						LOGGER.Info("Downloaded SharePoint file (specific version)");
						return SharePointResponses.Success();
					}
				}

				// When the item exposes a download URL, it is fetched with a plain HttpClient
				// rather than through the Graph client.
				var downloadUrl = SharePointFileTransport.TryGetDownloadUrl(driveItem);
				if (!string.IsNullOrEmpty(downloadUrl))
				{
					// ResponseHeadersRead returns once headers arrive, so the body streams to disk
					// instead of being buffered in memory; a non-success status throws and the
					// catch below removes the temp file.
					using var response = await SharePointFileTransport.DownloadHttpClient
						.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead, ct)
						.ConfigureAwait(false);

					response.EnsureSuccessStatusCode();

					using (var httpStream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false))
					{
						await using (var fileStream = File.Create(partialFile))
						{
							await httpStream.CopyToAsync(fileStream, ct).ConfigureAwait(false);
						}
					}

					SharePointFileTransport.AtomicReplace(partialFile, outputFile);

					LOGGER.Info("Downloaded SharePoint file via @microsoft.graph.downloadUrl");
					return SharePointResponses.Success();
				}

				// Fall back to the Graph content stream for the resolved drive item. This includes direct drive content and
				// share-link items resolved via Graph into a concrete drive item with content access.
				Stream stream;

				switch (fd.FileLocator)
				{
					case DriveLocator locator:
						stream = await client.Drives[locator.DriveId].Items[locator.DriveItemId].Content.GetAsync(cancellationToken: ct).ConfigureAwait(false);
						break;

					case UrlLocator urlLocator:
						stream = await client.Shares[GraphShareResolver.ToSharingToken(urlLocator.Url)].DriveItem.Content.GetAsync(cancellationToken: ct).ConfigureAwait(false);
						break;

					default:
						throw new SharePointServiceException(
							"Unknown SharePoint file locator type");
				}

				using (var defaultStream = stream)
				{
					await using (var defaultDestinationStream = File.Create(partialFile))
					{
						await defaultStream.CopyToAsync(defaultDestinationStream, ct).ConfigureAwait(false);
					}
				}

				SharePointFileTransport.AtomicReplace(partialFile, outputFile);

				LOGGER.Info("Downloaded SharePoint file (latest version)");
				return SharePointResponses.Success();
			}
			catch
			{
				// Any failure, cancellation included, deletes the partial file and rethrows so
				// DownloadFile decides how to report it.
				SharePointFileTransport.TryDeleteTempFile(partialFile);
				throw;
			}
		}

		/// <summary>
		/// Drive locators already carry the ids; for share links the ids come from the fetched
		/// item's parent reference and id, and null is returned when either is empty. The work is
		/// synchronous, hence Task.FromResult.
		/// </summary>
		private static Task<(string driveId, string itemId)?> ResolveDriveAndItemIds(
			GraphServiceClient client,
			SharePointFileDescriptor fd,
			Microsoft.Graph.Models.DriveItem driveItem,
			CancellationToken ct)
		{
			switch (fd.FileLocator)
			{
				case DriveLocator locator:
					return Task.FromResult<(string driveId, string itemId)?>((locator.DriveId, locator.DriveItemId));

				case UrlLocator:
					var driveId = driveItem?.ParentReference?.DriveId;
					var itemId = driveItem?.Id;
					if (!string.IsNullOrEmpty(driveId) && !string.IsNullOrEmpty(itemId))
						return Task.FromResult<(string driveId, string itemId)?>((driveId, itemId));
					return Task.FromResult<(string driveId, string itemId)?>(null);

				default:
					return Task.FromResult<(string driveId, string itemId)?>(null);
			}
		}

		private static async Task<List<DriveItemVersion>> GetFileVersionsAsync(
			GraphServiceClient client,
			string driveId,
			string itemId,
			CancellationToken ct = default)
		{
			var versions = new List<DriveItemVersion>();

			// Follows OData paging: the first request goes to the versions collection and each
			// later one to the previous page's next link, until a page has none; all versions are
			// collected into one list in page order.
			var pages = PagedAsyncEnumerable.EnumerateAsync<DriveItemVersionCollectionResponse, DriveItemVersion>(
				(nextLink, c) =>
					nextLink is null
						? client.Drives[driveId].Items[itemId].Versions.GetAsync(cancellationToken: c)
						: client.Drives[driveId].Items[itemId].Versions.WithUrl(nextLink).GetAsync(cancellationToken: c),
				page => page.Value,
				page => page.OdataNextLink,
				ct);

			await foreach (var version in pages.ConfigureAwait(false))
			{
				versions.Add(version);
			}

			return versions;
		}

		public async Task<ISharePointResponse> UploadFile(
			string destinationDriveId,
			string destinationParentDriveItemId,
			string localPath,
			string name,
			string preferredAccountHomeId = null)
		{
			ArgumentException.ThrowIfNullOrWhiteSpace(destinationDriveId, nameof(destinationDriveId));
			ArgumentException.ThrowIfNullOrWhiteSpace(destinationParentDriveItemId, nameof(destinationParentDriveItemId));
			ArgumentException.ThrowIfNullOrWhiteSpace(localPath, nameof(localPath));
			ArgumentException.ThrowIfNullOrWhiteSpace(name, nameof(name));

			// Not linked to any caller token, so only this deadline cancels; it reaches session
			// creation and the transfer, not client creation.
			using var deadline = new CancellationTokenSource(UploadTimeout);
			var ct = deadline.Token;

			// Tracks what was in flight so the cancellation handler below can report it.
			var stage = "signing in";
			var stopwatch = Stopwatch.StartNew();

			try
			{
				LOGGER.Info("Uploading SharePoint file");

				var client = await GetGraphClient(false, false, preferredAccountHomeId).ConfigureAwait(false);

				try
				{
					if (client == null)
					{
						return SharePointResponses.Failure(
							"SharePoint authentication not available. Please sign in to SharePoint in Settings.");
					}

					stage = "opening the file";
					// FileShare.Read lets other readers open the file during the upload but keeps
					// writers out.
					await using var fileStream = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read);

					// The replace conflict behaviour overwrites an existing item with the same
					// name in the target folder.
					var uploadSessionBody = new CreateUploadSessionPostRequestBody
					{
						Item = new DriveItemUploadableProperties
						{
							AdditionalData = new Dictionary<string, object>
							{
								{ "@microsoft.graph.conflictBehavior", "replace" }
							}
						}
					};

					// A parent id equal to the drive id is treated as the drive root and addressed
					// through Root; otherwise the named child is addressed under the parent item.
					var isRootFolder = destinationDriveId == destinationParentDriveItemId;
					var item = isRootFolder
						? client.Drives[destinationDriveId].Root.ItemWithPath(name)
						: client.Drives[destinationDriveId].Items[destinationParentDriveItemId].ItemWithPath(name);

					stage = "creating the upload session";
					var uploadSession = await item.CreateUploadSession
						.PostAsync(uploadSessionBody, cancellationToken: ct)
						.ConfigureAwait(false);

					// Records the file length for the cancellation log, e.g. uploading 1048576
					// bytes.
					stage = $"uploading {fileStream.Length} bytes";
					var uploadTask = new LargeFileUploadTask<DriveItem>(uploadSession, fileStream);
					// No progress reporter and up to 3 tries, all bounded by the deadline token.
					var result = await uploadTask.UploadAsync(null, 3, ct).ConfigureAwait(false);

					if (result.UploadSucceeded)
					{
						LOGGER.Info($"Successfully uploaded {name} to SharePoint");
						return SharePointResponses.Success();
					}

					// A failed result carries no exception, so the item response's text, or a
					// generic message, becomes the failure.
					var uploadError = result.ItemResponse?.ToString() ?? "Upload failed for an unknown reason";
					LOGGER.Error($"Upload failed: {uploadError}");
					return SharePointResponses.Failure(uploadError);
				}
				finally
				{
					client?.Dispose();
				}
			}
			catch (OperationCanceledException)
			{
				// Example: a deadline hit mid-transfer logs cancelled while uploading 1048576
				// bytes, after 600.0 s (the 10-minute upload limit); the suffix appears only when
				// the deadline fired.
				LOGGER.Warn($"Upload of {name} cancelled while {stage}, after {stopwatch.Elapsed.TotalSeconds:F1} s{(deadline.IsCancellationRequested ? $" (the {UploadTimeout.TotalMinutes:F0}-minute upload limit)" : string.Empty)}");
				throw;
			}
			catch (Exception ex)
			{
				LOGGER.Error($"Upload error: {ex.Message}");
				return SharePointResponses.Failure(ex.Message);
			}
		}

		private static IdentityAuthContext CreateAuthContext(
			bool isUserInitiated = false,
			bool allowInteractive = false,
			string preferredAccountHomeId = null,
			bool userInitiated = false,
			IntPtr parentWindowHandle = default(IntPtr))
		{
			// When interactive sign-in is allowed and no parent window was given, the main window
			// handle is looked up so a prompt has an owner. UserInitiated comes only from
			// userInitiated, and the claims challenge is always null.
			var handle = parentWindowHandle;
			if (allowInteractive && handle == IntPtr.Zero)
				handle = IdentityParentWindow.ResolveMainWindowHandle();

			return new IdentityAuthContext
			{
				ParentWindowHandle = handle,
				AllowInteractive = allowInteractive,
				ClaimsChallenge = null,
				PreferredAccountHomeId = preferredAccountHomeId,
				UserInitiated = userInitiated
			};
		}
	}
}
