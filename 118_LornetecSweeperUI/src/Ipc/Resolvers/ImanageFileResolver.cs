/*
 * Turns iManage tokens of the form library!docNumber[.version] into staged files. ResolveAsync
 * first asks the downloader to confirm a session, then parses each distinct token with
 * TryParseToken, downloads the document and hands its bytes to the shared ArtefactRegistry. Every
 * token ends up either as a StagedFileDto or as a FailedToken with a reason, and only cancellation
 * escapes as an exception. One HashSet serves both the signed-out path and the main loop, so each
 * distinct non-blank token yields at most one entry in either list.
 */
using System.Globalization;
using System.Reflection;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.Sweeper.UI.Ipc.Resolvers;

internal sealed class ImanageFileResolver : ICleanFileResolver
{
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    private readonly IImanageFileDownloader _downloader;
    private readonly ArtefactRegistry _artefactRegistry;

    public ImanageFileResolver(IImanageFileDownloader downloader, ArtefactRegistry artefactRegistry)
    {
        _downloader = downloader;
        _artefactRegistry = artefactRegistry;
    }

    public async Task<ResolveResult> ResolveAsync(
        IReadOnlyList<string> tokens,
        CancellationToken ct)
    {
        var stagedFiles = new List<StagedFileDto>(tokens.Count);
        var failedTokens = new List<FailedToken>();
        // Repeated tokens are processed and reported only once.
        var reportedDuplicates = new HashSet<string>(StringComparer.Ordinal);

        // Sign in up front so a bad session surfaces as one message per token
        // rather than a download attempt for each.
        bool signedIn = await _downloader.EnsureSignedInAsync(ct).ConfigureAwait(false);
        // When sign-in fails, no token is parsed or downloaded, and each distinct token, blank
        // ones included, gets the same sign-in reason.
        if (!signedIn)
        {
            foreach (var token in tokens)
            {
                ct.ThrowIfCancellationRequested();
                if (!reportedDuplicates.Add(token))
                    continue;
                var reason = "Not signed in to iManage. Open the iManage picker once to sign in, then retry.";
                Logger.Warn($"[Resolver] iManage token '{token}' failed: {reason}");
                failedTokens.Add(new FailedToken(token, reason));
            }
            return new ResolveResult(stagedFiles, failedTokens);
        }

        foreach (var token in tokens)
        {
            ct.ThrowIfCancellationRequested();

            // Blank tokens are checked before the duplicate set, so each blank occurrence is
            // reported separately.
            if (string.IsNullOrWhiteSpace(token))
            {
                // Per-file failures must not throw, so report one and let the
                // other files still stage.
                const string reason = "Invalid iManage token format: expected library!docNumber[.version]";
                Logger.Warn($"[Resolver] iManage token '{token}' failed: {reason}");
                failedTokens.Add(new FailedToken(token, reason));
                continue;
            }

            // A repeated token stages and downloads one package, not N
            // identical copies of it.
            if (!reportedDuplicates.Add(token))
                continue;

            // For example, "LIB!1234.5" gives library "LIB", docNumber 1234 and version 5, while
            // "LIB!1234" leaves version null.
            if (!TryParseToken(token, out var library, out var docNumber, out var version))
            {
                const string reason = "Invalid iManage token format: expected library!docNumber[.version]";
                Logger.Warn($"[Resolver] iManage token '{token}' failed: {reason}");
                failedTokens.Add(new FailedToken(token, reason));
                continue;
            }

            try
            {
                // A null version is passed through unchanged, which leaves the choice of version
                // to the downloader.
                var file = await _downloader.DownloadAsync(
                    library,
                    docNumber,
                    version,
                    ct).ConfigureAwait(false);

                // The origin records the version the download actually returned.
                var origin = new DmsFileOriginDto
                {
                    Dms = Lornetec.Metadata.WebHost.EFilesSource.Imanage,
                    Library = library,
                    DocumentNumber = docNumber.ToString(CultureInfo.InvariantCulture),
                    VersionNumber = file.Version?.ToString(CultureInfo.InvariantCulture),
                };

                // Path keeps the downloaded name as returned, while the registry receives the
                // parsed form.
                var fileName = file.FileName.ParseWindowsFriendly();
                stagedFiles.Add(new StagedFileDto
                {
                    Path = file.FileName,
                    Handle = _artefactRegistry.StageBytes(
                        fileName,
                        file.Content,
                        origin: origin),
                    Origin = origin,
                });
            }
            catch (OperationCanceledException)
            {
                // This catch must stay ahead of the general one; otherwise a cancellation during a
                // download would be recorded as a failed token instead of ending the whole call.
                throw;
            }
            catch (NotSignedInException)
            {
                // The session can lapse between the up-front check and a download, so this case
                // gets the same message as the signed-out path.
                var reason = "Not signed in to iManage. Open the iManage picker once to sign in, then retry.";
                Logger.Warn($"[Resolver] iManage token '{token}' failed: {reason}");
                failedTokens.Add(new FailedToken(token, reason));
            }
            catch (Exception ex)
            {
                // The full exception goes to the error log, while the reason shown for the token
                // carries only its message.
                Logger.Error($"[Resolver] iManage download failed for token '{token}'", ex);
                var reason = $"Download failed: {ex.Message}";
                Logger.Warn($"[Resolver] iManage token '{token}' failed: {reason}");
                failedTokens.Add(new FailedToken(token, reason));
            }
        }

        return new ResolveResult(stagedFiles, failedTokens);
    }

    /// <summary>
    /// Parse an iManage token of shape <c>library!docNumber[.version]</c> into
    /// its components.
    /// </summary>
    private static bool TryParseToken(
        string token,
        out string library,
        out long docNumber,
        out long? version)
    {
        // The outputs are reset first because every early return must still assign them.
        library = string.Empty;
        docNumber = 0;
        version = null;

        var bang = token.IndexOf('!');
        // The first '!' splits the token, so library never contains '!'. A missing '!', an empty
        // library ("!12") or nothing after it ("LIB!") fails.
        if (bang <= 0 || bang == token.Length - 1)
            return false;

        library = token[..bang];
        var rest = token[(bang + 1)..];

        // Only the first '.' separates the version, so "LIB!1.2.3" leaves "2.3", which the
        // digit-only parse below rejects.
        var dotIndex = rest.IndexOf('.');
        string docNumStr;
        string? versionStr;
        if (dotIndex < 0)
        {
            docNumStr = rest;
            versionStr = null;
        }
        else
        {
            docNumStr = rest[..dotIndex];
            versionStr = rest[(dotIndex + 1)..];
            // A trailing dot with no version, as in "LIB!12.", is invalid rather than treated as
            // no version.
            if (string.IsNullOrEmpty(versionStr))
                return false;
        }

        // NumberStyles.None accepts digits only: signs, whitespace and
        // thousand separators are rejected.
        if (!long.TryParse(docNumStr, NumberStyles.None, CultureInfo.InvariantCulture, out docNumber))
            return false;

        if (versionStr is not null)
        {
            // Values beyond long.MaxValue also fail to parse, so an oversized version makes the
            // whole token invalid.
            if (!long.TryParse(versionStr, NumberStyles.None, CultureInfo.InvariantCulture, out var v))
                return false;
            version = v;
        }

        return true;
    }
}
