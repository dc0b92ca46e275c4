/*
 * Stages local files named by path. Each distinct, non-blank path that exists is read whole into
 * memory and handed to the ArtefactRegistry under its file name, and every other path becomes a
 * FailedToken with a short reason. The work is synchronous, so the returned task is already
 * complete.
 */
using System.IO;
using System.Reflection;
using log4net;

namespace Lornetec.Sweeper.UI.Ipc.Resolvers;

internal sealed class LocalPathResolver : ICleanFileResolver
{
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    private readonly ArtefactRegistry _artefactRegistry;

    public LocalPathResolver(ArtefactRegistry artefactRegistry)
    {
        _artefactRegistry = artefactRegistry;
    }

    public Task<ResolveResult> ResolveAsync(
        IReadOnlyList<string> tokens,
        CancellationToken ct)
    {
        var stagedFiles = new List<Lornetec.Sweeper.Types.Transport.StagedFileDto>(tokens.Count);
        var failedTokens = new List<FailedToken>();
        // Paths are compared ignoring case, so "C:\a.txt" and "c:\A.TXT" count as one and the
        // first spelling is the one kept.
        var seenTokens = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var token in tokens)
        {
            ct.ThrowIfCancellationRequested();

            if (string.IsNullOrWhiteSpace(token))
            {
                failedTokens.Add(new FailedToken(token, "empty path"));
                continue;
            }

            // A repeated token would stage and process the same file twice.
            if (!seenTokens.Add(token))
                continue;

            // File.Exists also returns false for paths it cannot check, such as ones without
            // access, so those are reported as not found too.
            if (!File.Exists(token))
            {
                Logger.Warn($"[Resolver] Local file not found: {token}");
                failedTokens.Add(new FailedToken(token, "file not found"));
                continue;
            }

            // A file can still vanish or be locked after the existence check, and such read errors
            // become a failed token instead of aborting the batch.
            try
            {
                var content = File.ReadAllBytes(token);
                stagedFiles.Add(new Lornetec.Sweeper.Types.Transport.StagedFileDto
                {
                    Path = token,
                    Handle = _artefactRegistry.StageBytes(
                        Lornetec.Utilities.NetStandard.Files.FileName.Parse(Path.GetFileName(token)),
                        content),
                });
            }
            catch (Exception ex)
            {
                Logger.Warn($"[Resolver] Failed to read {token}: {ex.Message}");
                failedTokens.Add(new FailedToken(token, $"read failed: {ex.Message}"));
            }
        }

        return Task.FromResult(new ResolveResult(stagedFiles, failedTokens));
    }
}
