namespace Lornetec.Sweeper.UI.Mip;

using System.Diagnostics;
using Lornetec.Metadata.WebHost;
using Lornetec.Office.Mip;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Types.Extensions;
using Lornetec.Sweeper.Types.Settings;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Utilities.NetStandard.Logging;
using log4net;

/// The in-memory counterpart of <see cref="MipDocumentGate"/> for the add-in pipe: the attachment arrives as bytes,
/// so a protected buffer is staged to a short-lived temp file, handed to the document gate, and the answer is
/// mapped to a <see cref="MipBytesOutcome"/>. The staged copy and the decrypted copy live only for one call.
///
/// <c>saveBehavior</c> is the Purview save policy; it is read on every call, so a policy change applies to the
/// next request.
internal sealed class MipBytesGate(MipDocumentGate documentGate, Func<MipSaveBehaviorKind> saveBehavior)
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(MipBytesGate));

    /// Whether a protected buffer can be handed back without its protection: Purview support is on and the
    /// save policy does not block unprotected copies.
    public bool CanUnprotect => documentGate.IsEnabled && saveBehavior() != MipSaveBehaviorKind.Block;

    /// Header-only sniff of an in-memory document; only RMS-protected content counts as protected.
    public static bool IsMipProtected(byte[] bytes)
    {
        using var stream = new MemoryStream(bytes, writable: false);
        return MipSniffer.Classify(stream).Class == MipFileClass.RmsProtected;
    }

    /// The blocking result for a protected document that cannot be processed here.
    public static IssueDto[] RefusalIssues(string path) =>
        [IssueDto.From(new[] { path }, EIssueKind.MipProtected)];

    /// Opens <paramref name="bytes"/> for <paramref name="operation"/>. Plain buffers pass through untouched.
    /// <paramref name="unprotectLabelledUnencrypted"/> is true for operations that hand back a copy without the
    /// protection (CLEAN, CONVERT_TO_PDF): those are refused when the save policy blocks unprotected copies, and a
    /// decrypted input carries <see cref="EIssueKind.MipProtectionRemoved"/>; an operation that only reads (SCAN)
    /// carries <see cref="EIssueKind.MipProtected"/> instead.
    public async Task<MipBytesOutcome> OpenAsync(
        string operation, string path, byte[] bytes, bool unprotectLabelledUnencrypted)
    {
        if (!IsMipProtected(bytes))
        {
            return new MipBytesOutcome.Readable(bytes);
        }

        var name = LogSanitizer.LogFileName(Path.GetFileName(path));
        if (unprotectLabelledUnencrypted && saveBehavior() == MipSaveBehaviorKind.Block)
        {
            Log.Info($"[IPC-Svc] {operation} refused for {name}: Purview-protected and the save policy blocks unprotected copies");
            return new MipBytesOutcome.Refused(RefusalIssues(path));
        }

        // The staged name keeps the original file name last, so its extension survives.
        var staged = Path.Combine(Path.GetTempPath(), $"ZaldeRex-mip-{Guid.NewGuid():N}-{Path.GetFileName(path)}");
        try
        {
            await File.WriteAllBytesAsync(staged, bytes).ConfigureAwait(false);

            // The add-in pipe has no window to prompt from, so the decrypt is never interactive.
            var outcome = await documentGate.OpenAsync(staged, interactive: false, CancellationToken.None).ConfigureAwait(false);
            switch (outcome)
            {
                case MipGateOutcome.NotProtected:
                    return new MipBytesOutcome.Readable(bytes);
                case MipGateOutcome.Blocked blocked:
                    Log.Info($"[IPC-Svc] {operation} blocked for {name}: {blocked.Issue.GetType().Name}");
                    return new MipBytesOutcome.Refused([new IssueItem(new[] { path }.ToPath(), blocked.Issue).ToDto()]);
                case MipGateOutcome.Decrypted decrypted:
                    byte[] plaintext;
                    try
                    {
                        plaintext = await File.ReadAllBytesAsync(decrypted.Plaintext).ConfigureAwait(false);
                    }
                    finally
                    {
                        decrypted.Owner.Delete(ignoreErrors: true);
                    }

                    var warning = IssueDto.From(
                        new[] { path },
                        unprotectLabelledUnencrypted ? EIssueKind.MipProtectionRemoved : EIssueKind.MipProtected);
                    return new MipBytesOutcome.Readable(plaintext, warning);
                default:
                    throw new UnreachableException();
            }
        }
        finally
        {
            DeleteQuietly(staged);
        }
    }

    private static void DeleteQuietly(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            Log.Warn($"Failed to delete staged MIP input {LogSanitizer.LogFileName(Path.GetFileName(path))}: {ex.Message}");
        }
    }
}
