using System.Threading;
using System.Threading.Tasks;
using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI.Mip;
using Lornetec.Sweeper.UI.Shell.Platform;

namespace Lornetec.Sweeper.UI.Shell.Windows.Mip;

internal static partial class MipGateStep
{
    /// <summary>
    /// Opens the artefact through the gate before any analysis. A protected file that cannot be
    /// opened yields <see cref="MipPrologue.Blocked"/>; a decrypted one has its artefact swapped for
    /// the plaintext copy and yields the protection-removed <see cref="MipPrologue.Warning"/>, as
    /// does an artefact already decrypted earlier. A file known or found to be unprotected yields
    /// the empty prologue. The webapp is told about protected files through
    /// <paramref name="notices"/> while the decrypt runs.
    /// </summary>
    internal static async Task<MipPrologue> RunAsync(
        MipDocumentGate gate,
        ArtefactRegistry artefacts,
        ArtefactHandle handle,
        string? displayPath,
        IMipFileNotices notices)
    {
        var resolved = artefacts.ResolveWithProtection(handle);
        var path = displayPath ?? resolved.Target.ExportName.ToString();

        if (resolved.ProtectionStripped)
        {
            return new MipPrologue(null, IssueDto.From(new[] { path }, EIssueKind.MipProtectionRemoved));
        }

        // A sniff that already found the file unprotected is not repeated.
        if (resolved.SniffedRmsProtected == false)
        {
            return default;
        }

        MipGateOutcome outcome;
        using (notices.BeginDecrypt(handle))
        {
            outcome = await gate.OpenAsync(
                resolved.Target.Source,
                interactive: true,
                CancellationToken.None,
                onProtectedDetected: _ => notices.Publish(handle, detected: true, decryptedAs: null)).ConfigureAwait(false);
        }

        switch (outcome)
        {
            case MipGateOutcome.Decrypted decrypted:
                artefacts.ReplaceWithDecryptedCopy(handle, decrypted.Owner, decrypted.DecryptedAs);
                notices.Publish(handle, detected: true, decrypted.DecryptedAs);
                Log.Info($"Decrypted artefact {handle} before analysis");
                return new MipPrologue(null, IssueDto.From(new[] { path }, EIssueKind.MipProtectionRemoved));
            case MipGateOutcome.Blocked blocked:
                artefacts.RecordClassification(handle, true);
                Log.Info($"Artefact {handle} is protected and cannot be opened: {blocked.Issue.GetType().Name}");
                return new MipPrologue(ToDto(path, blocked.Issue), null);
            case MipGateOutcome.NotProtected { SniffCompleted: true }:
                artefacts.RecordClassification(handle, false);
                return default;
            default:
                // An unfinished sniff leaves the classification unknown and the file passes through.
                return default;
        }
    }
}
