namespace Lornetec.Sweeper.UI.Mip;

using System.Diagnostics;
using Lornetec.Metadata.WebHost;
using Lornetec.Office.Mip;
using static Lornetec.Sweeper.Engine.Reports.Issue;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Logging;
using log4net;

/// The UI MIP decrypt gate: given the ORIGINAL file, it classifies, decrypts when sanctioned (engine default or per-file
/// interactive opt-in), stages the plaintext, and maps the result to what the caller does next. <br/>
///
/// <b>Flag-injected on purpose</b>: <c>isEnabled</c> is the resolved effective flow (beta gate ∧ Purview opt-in)
/// the UI must honour even though it doesn't read the user settings itself; it is read on every check.
public sealed class MipDocumentGate(
    Func<IMipDecryptService?> decryptService,
    Func<bool> isEnabled,
    UsedTempFilesSink usedTempFiles,
    Func<nint>? resolveParentWindow = null)
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(MipDocumentGate));

    /// The shared decrypt + staging work (<seealso cref="MipProtectedFileOpener"/>).
    private readonly MipProtectedFileOpener mipFiles = new(
        decryptService,
        MipStagingDirectory.ReclaimedBy(usedTempFiles),
        resolveParentWindow);

    /// Dynamic flag; read on every call, so a change at runtime applies to the next request.
    public bool IsEnabled => isEnabled();

    /// Classify, then decrypt when sanctioned (engine default or per-file interactive opt-in); <seealso cref="MipAccessDeniedException"/> keeps its owner as <see cref="EIssueKind.MipAccessDenied"/>.
    /// <paramref name="onProtectedDetected"/> reports whether Purview is on for a sniffed MIP file — how the surface decides whether it's actionable or passes through
    /// without blocking what it has — before Purview consent is known.
    public async Task<MipGateOutcome> OpenAsync(
        FilePath source, bool interactive, CancellationToken ct, Action<bool>? onProtectedDetected = null)
    {
        // Only the sanitised name goes into log lines below.
        var name = LogSanitizer.LogFileName(source.Name.ToString());

        var classification = MipProtectedFileOpener.Classify(source);
        // An unreadable header is not treated as protected: the file passes through, and false
        // records that the sniff never finished.
        if (!classification.SniffCompleted)
        {
            Log.Warn($"Could not sniff {name} for RMS protection: {classification.Evidence}");
            return new MipGateOutcome.NotProtected(classification.Evidence, false);
        }

        // True marks a completed sniff, so the caller can tell a confirmed plain file from an
        // unknown one.
        if (!classification.IsRmsProtected)
        {
            return new MipGateOutcome.NotProtected(classification.Evidence, true);
        }

        // Read once so the callback and the branch below see the same value even if the flag flips
        // at runtime.
        var enabled = IsEnabled;
        // Raised before the enabled check, so the surface learns about protected files even while
        // Purview support is off.
        onProtectedDetected?.Invoke(enabled);
        if (!enabled)
        {
            Log.Info($"{name} is RMS-protected ({classification.Evidence}) but Purview support is off");
            // A protected file with support off blocks rather than passing through, since its
            // bytes would be unreadable.
            return new MipGateOutcome.Blocked(new MipUnavailable());
        }

        Log.Info($"{name} is RMS-protected ({classification.Evidence}); decrypting");

        // ConfigureAwait(false) keeps the continuation off the UI context; the staging below does
        // not need it.
        var decrypted = await mipFiles.DecryptAsync(source, interactive, ct).ConfigureAwait(false);
        return decrypted switch
        {
            MipOpenResult.Decrypted d => new MipGateOutcome.Decrypted(
                d.Plaintext, TempFile.From(d.Plaintext, TempFileFactory.Default.TempDirectory), d.Protection, d.DecryptedAs),
            MipOpenResult.NotProtected n => PassThrough(name, n),
            MipOpenResult.Failed f => Blocked(name, f),
            _ => throw new UnreachableException(),
        };

        // The decrypt service may find no protection even after a positive sniff; the document
        // then proceeds as plain.
        static MipGateOutcome PassThrough(string name, MipOpenResult.NotProtected n)
        {
            Log.Info($"{name} is not RMS-protected after all: {n.Evidence}");
            return new MipGateOutcome.NotProtected(n.Evidence, true);
        }
    }

    /// <summary>
    /// Every failure kind becomes a blocking issue; anything unmatched is treated as transient so
    /// the user can retry.
    /// </summary>
    private static MipGateOutcome Blocked(string name, MipOpenResult.Failed failed)
    {
        // Only access denial carries the owner into the issue; the other kinds keep their detail
        // in the log reason.
        var (issue, reason) = failed switch
        {
            { Kind: MipFailureKind.AccessDenied, Cause: MipAccessDeniedException denied } =>
                (new MipAccessDenied(denied.Owner),
                    $"Insufficient rights (owner: {denied.Owner}, missing: {denied.MissingRight}, can view: {denied.CanView})"),
            { Kind: MipFailureKind.SignInRequired } =>
                (new MipSignInRequired(), "Sign-in required to decrypt"),
            { Kind: MipFailureKind.ConsentRequired } =>
                (new MipConsentRequired(), "Tenant has not consented to Azure Rights Management"),
            { Kind: MipFailureKind.Unsupported } =>
                (new MipUnsupported(), "The Purview SDK declined the file"),
            { Kind: MipFailureKind.Staging } =>
                (new EngineFailure($"Could not write the decrypted copy: {failed.Cause.Message}"), "Could not stage a decrypt target"),
            { Kind: MipFailureKind.Transient } =>
                (new MipTransient(), "Protection service unreachable"),
            _ => ((Failure)new MipTransient(), "Unclassified protection failure"),
        };
        // The exception message is logged here but surfaced to the user only for staging failures.
        Log.Warn($"{name}: {reason}: {failed.Cause.Message}");
        return new MipGateOutcome.Blocked(issue);
    }
}
