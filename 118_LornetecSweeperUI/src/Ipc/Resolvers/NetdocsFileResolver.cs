/*
 * Turns a batch of NetDocs clean tokens into staged files in two passes. The first pass decodes
 * and de-duplicates every token without calling the downloader. Malformed or blank tokens go into
 * the failure list, and unfilled placeholders are dropped silently. Only when at least one token
 * decodes cleanly does the second pass run: it checks the session once and then downloads each
 * valid token in order. Each download's bytes are staged through the artefact registry. Unless
 * cancellation is thrown, every input token except skipped placeholders and repeated non-blank
 * tokens ends up either resolved or failed.
 */
using System.Globalization;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.Sweeper.UI.Ipc.Resolvers;

/// <summary>
/// Resolves a NetDocs clean request by fetching each token's bytes through
/// <see cref="INetdocsFileDownloader"/> and staging the result as an artifact.
/// </summary>
/// <remarks>
/// <para>
/// Before any download, <see cref="INetdocsFileDownloader.EnsureSignedInAsync"/> is checked. If it
/// returns <c>false</c>, every valid NetDocs token in the request is reported as failed with a
/// &quot;NetDocs is not connected&quot; reason instead of being attempted.
/// </para>
/// <para>
/// <b>Failure isolation.</b> One bad token must not abort the batch: each token is fetched inside its
/// own try/catch and reported either as a <see cref="StagedFileDto"/> in
/// <see cref="ResolveResult.Resolved"/> or as a <see cref="FailedToken"/> with a user-readable reason.
/// </para>
/// </remarks>
internal sealed class NetdocsFileResolver : ICleanFileResolver
{
    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    private readonly INetdocsFileDownloader _downloader;
    /// <summary>
    /// The registry stores the downloaded bytes and returns the handle that is copied into each
    /// StagedFileDto.
    /// </summary>
    private readonly ArtefactRegistry _artefacts;

    public NetdocsFileResolver(INetdocsFileDownloader downloader, ArtefactRegistry artefactRegistry)
    {
        _downloader = downloader;
        _artefacts = artefactRegistry;
    }

    /// <summary>
    /// Resolves NetDocs-bound tokens. Tokens follow <c>&lt;docId&gt;</c>, <c>&lt;docId&gt;.&lt;version&gt;</c> or
    /// <c>netdocuments:&lt;filename&gt;:&lt;docId&gt;:&lt;version&gt;</c> (optional trailing
    /// <c>:&lt;versionRealHint&gt;</c> segments).
    /// </summary>
    /// <exception cref="OperationCanceledException">Propagated to the caller; per-token failures are returned via <see cref="ResolveResult.Failed"/>.</exception>
    public async Task<ResolveResult> ResolveAsync(IReadOnlyList<string> tokens, CancellationToken ct)
    {
        // Capacity is the token count, which is an upper bound on how many files can resolve.
        var resolved = new List<StagedFileDto>(tokens.Count);
        var failed = new List<FailedToken>();
        // The comparison is ordinal and the raw token is stored, while decoding trims. So "4821"
        // and " 4821 " are not treated as repeats, and both get downloaded.
        var seenTokens = new HashSet<string>(StringComparer.Ordinal);
        // Keeps the decoded parts alongside the raw token, so the download pass does not parse
        // again and failures still report the token as received.
        var validTokens = new List<(string Token, string DocId, int? Version, string? VersionRealHint)>();
        foreach (var probe in tokens)
        {
            ct.ThrowIfCancellationRequested();

            // This check runs before de-duplication, so each blank entry in the request produces
            // its own failure.
            if (string.IsNullOrWhiteSpace(probe))
            {
                const string reason = "Invalid NetDocs token format: expected docId[.version] or netdocuments:<filename>:<docId>:<version>";
                NetdocsFileResolver.Log.Warn($"[Resolver] NetDocs token '{probe}' failed: {reason}");
                failed.Add(new FailedToken(probe, reason));
                continue;
            }

            // A repeated token is skipped with no entry in either list; its first occurrence's
            // outcome stands for all copies.
            if (!seenTokens.Add(probe))
            {
                continue;
            }

            // The out values are meaningful only when the outcome is Ok; they are read only after
            // that check.
            NetdocsFileResolver.DecodeTokenOutcome kind = NetdocsFileResolver.TryDecodeTokenAny(probe, out var decodedDocId, out var decodedVersion, out var decodedVersionRealHintEarly);
            // A placeholder is neither resolved nor failed, so it never reaches the caller.
            if (kind == NetdocsFileResolver.DecodeTokenOutcome.Placeholder)
            {
                NetdocsFileResolver.Log.Debug($"[Resolver] NetDocs token '{probe}' is an unfilled Send-to-Application slot; skipping.");
                continue;
            }

            if (kind != NetdocsFileResolver.DecodeTokenOutcome.Ok)
            {
                const string reason = "Invalid NetDocs token format: expected docId[.version] or netdocuments:<filename>:<docId>:<version>";
                NetdocsFileResolver.Log.Warn($"[Resolver] NetDocs token '{probe}' failed: {reason}");
                failed.Add(new FailedToken(probe, reason));
                continue;
            }

            validTokens.Add((Token: probe, DocId: decodedDocId, Version: decodedVersion, VersionRealHint: decodedVersionRealHintEarly));
        }

        // With nothing valid to fetch, the result is returned before the downloader is used at
        // all, so no sign-in check happens.
        if (validTokens.Count == 0)
        {
            return new ResolveResult(resolved, failed);
        }

        // Check the session before downloading; when it is offline, every valid token fails
        // with the same reason.
        var signedIn = await _downloader.EnsureSignedInAsync(ct).ConfigureAwait(false);
        // The session is checked once per batch. When it is offline, none of the valid tokens are
        // downloaded.
        if (!signedIn)
        {
            foreach (var (token, _, _, _) in validTokens)
            {
                NetdocsFileResolver.Log.Warn($"[Resolver] NetDocs token '{token}' failed: NetDocs is not connected.");
                failed.Add(new FailedToken(token, NetdocsFileResolver.NotSignedInReason));
            }

            return new ResolveResult(resolved, failed);
        }

        // Downloads run one at a time, in request order.
        foreach (var (token, docId, version, versionRealHint) in validTokens)
        {
            ct.ThrowIfCancellationRequested();

            try
            {
                var file = await _downloader.DownloadAsync(docId, version, versionRealHint, ct).ConfigureAwait(false);
                // Precedence for the origin version: the router hint, then the downloader's
                // DisplayVersion, then the parsed number as an invariant string, otherwise null.
                // For example, "netdocuments:a.docx:4821-7:3:3.1" yields "3.1", and "4821-7.2"
                // with an empty DisplayVersion yields "2".
                var originVersion = !string.IsNullOrEmpty(versionRealHint)
                    ? versionRealHint
                    : (string.IsNullOrEmpty(file.DisplayVersion) ? version?.ToString(CultureInfo.InvariantCulture) : file.DisplayVersion);
                var origin = DmsFileOriginDto.ForNetDocuments(docId, originVersion);
                // The staged name goes through ParseWindowsFriendly, while the DTO's Path keeps
                // the downloader's raw FileName.
                var handle = _artefacts.StageBytes(file.FileName.ParseWindowsFriendly(), file.Content, origin);

                resolved.Add(new StagedFileDto
                {
                    Path = file.FileName,
                    Handle = handle,
                    Origin = origin,
                });
            }
            catch (OperationCanceledException)
            {
                // This catch must stay ahead of the general one; otherwise cancellation would be
                // recorded as a per-token "Download failed" entry instead of aborting the batch.
                throw;
            }
            catch (NotSignedInException)
            {
                // The session can lapse after the upfront check. Only this token fails, and later
                // tokens are still attempted.
                NetdocsFileResolver.Log.Warn($"[Resolver] NetDocs token '{token}' failed: {NetdocsFileResolver.NotSignedInReason}");
                failed.Add(new FailedToken(token, NetdocsFileResolver.NotSignedInReason));
            }
            catch (Exception ex)
            {
                // The full exception goes to the log, but the caller's reason carries only its
                // message.
                NetdocsFileResolver.Log.Error($"[Resolver] NetDocs download failed for token '{token}'", ex);
                var reason = $"Download failed: {ex.Message}";
                NetdocsFileResolver.Log.Warn($"[Resolver] NetDocs token '{token}' failed: {reason}");
                failed.Add(new FailedToken(token, reason));
            }
        }

        return new ResolveResult(resolved, failed);
    }

    /// <summary>Reason string returned per-token when the NetDocs session is offline.</summary>
    private const string NotSignedInReason = "NetDocs is not connected.";

    /// <summary>
    /// A "netdocuments:" prefix (matched case-insensitively) selects the router format; anything
    /// else is read as the legacy docId[.version] form.
    /// </summary>
    private static NetdocsFileResolver.DecodeTokenOutcome TryDecodeTokenAny(string token, out string docId, out int? version, out string? versionRealHint)
    {
        docId = string.Empty;
        version = null;
        versionRealHint = null;

        var trimmed = token.Trim();
        if (trimmed.Length == 0)
        {
            return NetdocsFileResolver.DecodeTokenOutcome.Malformed;
        }

        if (trimmed.StartsWith("netdocuments:", StringComparison.OrdinalIgnoreCase))
        {
            return NetdocsFileResolver.TryDecodeNetdocumentsRouterToken(trimmed, out docId, out version, out versionRealHint);
        }

        // Legacy forms:
        //   <docId>
        //   <docId>.<version>
        var firstDot = trimmed.IndexOf('.');
        // With no dot, the whole trimmed token is the docId and the version stays null; "4821-7"
        // gives docId "4821-7".
        if (firstDot < 0)
        {
            docId = trimmed;
            return NetdocsFileResolver.TryValidateDocId(docId) ? NetdocsFileResolver.DecodeTokenOutcome.Ok : NetdocsFileResolver.DecodeTokenOutcome.Malformed;
        }

        // The split happens at the first dot, so "4821.2.1" leaves "2.1" as the version, which
        // fails to parse and makes the token Malformed.
        var docPart = trimmed.Substring(0, firstDot);
        var versionPart = trimmed.Substring(firstDot + 1);

        if (!NetdocsFileResolver.TryValidateDocId(docPart))
        {
            return NetdocsFileResolver.DecodeTokenOutcome.Malformed;
        }

        if (string.IsNullOrEmpty(versionPart))
        {
            return NetdocsFileResolver.DecodeTokenOutcome.Malformed;
        }

        // NumberStyles.None accepts digits only, with no sign, spaces or separators. A value above
        // int.MaxValue also fails and counts as Malformed.
        if (!int.TryParse(versionPart, NumberStyles.None, CultureInfo.InvariantCulture, out var parsedVersion))
        {
            return NetdocsFileResolver.DecodeTokenOutcome.Malformed;
        }

        docId = docPart;
        version = parsedVersion;
        return NetdocsFileResolver.DecodeTokenOutcome.Ok;
    }

    /// <summary>
    /// Splits on every colon. Segment 1 (the filename) is never read, segment 2 is the docId and
    /// segment 3 the version; "netdocuments:memo.docx:4821-7:3" gives docId "4821-7" and version 3.
    /// </summary>
    private static NetdocsFileResolver.DecodeTokenOutcome TryDecodeNetdocumentsRouterToken(string token, out string docId, out int? version, out string? versionRealHint)
    {
        docId = string.Empty;
        version = null;
        versionRealHint = null;

        var split = token.Split(':');
        // "netdocuments:memo.docx:" splits into three segments with an empty docId and is treated
        // as a placeholder; "netdocuments:memo.docx" has only two and is Malformed.
        if (split.Length < 4)
        {
            // A three-segment token with an empty docId is an unfilled placeholder.
            if (split.Length >= 3 && string.IsNullOrWhiteSpace(split[2]))
            {
                return NetdocsFileResolver.DecodeTokenOutcome.Placeholder;
            }

            return NetdocsFileResolver.DecodeTokenOutcome.Malformed;
        }

        docId = split[2];
        // A blank docId is also a placeholder when more segments follow, as in
        // "netdocuments:memo.docx::3".
        if (string.IsNullOrWhiteSpace(docId))
        {
            return NetdocsFileResolver.DecodeTokenOutcome.Placeholder;
        }
        if (!NetdocsFileResolver.TryValidateDocId(docId))
        {
            return NetdocsFileResolver.DecodeTokenOutcome.Malformed;
        }

        // Optional trailing segments form the version hint.
        if (split.Length > 4)
        {
            // Trailing segments are rejoined with colons, so "...:3:a:b" gives the hint "a:b". The
            // hint is set before the version is checked, so it can be filled even when Malformed
            // is returned.
            versionRealHint = string.Join(":", split, 4, split.Length - 4);
            // A single empty trailing segment, as in "...:4821-7:3:", gives an empty string, which
            // becomes null.
            if (string.IsNullOrEmpty(versionRealHint))
            {
                versionRealHint = null;
            }
        }

        var versionText = split[3];
        // An empty version segment still decodes as Ok, with the version left null.
        if (string.IsNullOrEmpty(versionText))
        {
            return NetdocsFileResolver.DecodeTokenOutcome.Ok;
        }

        if (!int.TryParse(versionText, NumberStyles.None, CultureInfo.InvariantCulture, out var parsedVersion))
        {
            return NetdocsFileResolver.DecodeTokenOutcome.Malformed;
        }

        version = parsedVersion;
        return NetdocsFileResolver.DecodeTokenOutcome.Ok;
    }

    /// <summary>
    /// char.IsLetterOrDigit accepts any Unicode letter or digit, not only ASCII. A dot is rejected,
    /// which is why legacy docIds cannot contain one.
    /// </summary>
    private static bool TryValidateDocId(string docId)
    {
        if (string.IsNullOrEmpty(docId))
        {
            return false;
        }

        // Accept only letters, digits, '-' and '_' so the value is safe to log.
        foreach (var ch in docId)
        {
            if (!char.IsLetterOrDigit(ch) && ch != '-' && ch != '_')
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Placeholder is kept apart from Malformed because placeholders are skipped silently rather
    /// than reported as failures.
    /// </summary>
    private enum DecodeTokenOutcome
    {
        Ok,
        Malformed,
        Placeholder,
    }
}
