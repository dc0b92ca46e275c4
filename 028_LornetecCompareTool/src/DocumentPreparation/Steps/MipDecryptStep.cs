using System.Diagnostics;
using log4net;
using Lornetec.Dms;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Office.Mip;
using Lornetec.Utilities.NetFramework;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using LocalFile = Lornetec.Dms.LocalFile;

namespace Lornetec.CompareTool.DocumentPreparation.Steps;

/// <summary>
/// Notices is left out of equality and hash, so it never tells two contexts apart. AccountsEpoch is
/// included, so a change of signed-in accounts yields an unequal context.
/// </summary>
internal record MipDecryptStepContext(
    FilePath SourcePath,
    bool IsBackgroundJob,
    long AccountsEpoch,
    IPreparationNotices? Notices = null)
{
    /// <summary>
    /// Equals and GetHashCode must cover the same three members; adding one to only one of them
    /// breaks hashing.
    /// </summary>
    public virtual bool Equals(MipDecryptStepContext? other)
    {
        return other is not null
               && SourcePath == other.SourcePath
               && IsBackgroundJob == other.IsBackgroundJob
               && AccountsEpoch == other.AccountsEpoch;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(SourcePath, IsBackgroundJob, AccountsEpoch);
    }
}

/// <summary>
/// Detects an Azure RMS–protected (Microsoft Purview) file and replaces it with its decrypted
/// plaintext. Placed before the Word/Excel/PDF conversion steps, so it never inspects an
/// already-converted document.
///
/// The detour is inert unless the file actually is RMS-protected: <see cref="MipProtectedFileOpener.Classify"/>
/// sniffs it first and any other file flows through untouched.
/// </summary>
internal class MipDecryptStep : PreparationStepBase<MipDecryptStepContext, FileLoadedResult>
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(MipDecryptStep));

    private readonly UsedTempFilesSink usedTempFiles;
    private readonly MipProtectedFileOpener opener;

    public MipDecryptStep(
        Func<IMipDecryptService> decryptService,
        UsedTempFilesSink usedTempFiles,
        PreparationCachingService cache,
        Func<nint>? resolveParentWindow = null)
        : base(cache)
    {
        this.usedTempFiles = usedTempFiles;
        // The opener stages its files in a directory reclaimed through the same sink that later
        // deletes the plaintext.
        opener = new MipProtectedFileOpener(decryptService,
            MipStagingDirectory.ReclaimedBy(usedTempFiles), resolveParentWindow);
    }

    public override PreparationStep Step => PreparationStep.MipDecrypt;

    protected override MipDecryptStepContext PrepareStepContext(DocumentPreparationContext context, FileLoadedResult prevStepResult)
    {
        // The epoch is read when the context is built, not when Run executes.
        return new MipDecryptStepContext(
            prevStepResult.LocalFile.FilePath,
            context.IsBackgroundJob,
            Identity.SignedInAccountsEpoch.Current,
            context.Notices);
    }

    protected override async Task<IPreparationResult> Run(
        ContextId contextId,
        MipDecryptStepContext context,
        CancellationToken cancellationToken)
    {
        var filePath = context.SourcePath;

        var classification = MipProtectedFileOpener.Classify(filePath);
        if (!classification.SniffCompleted)
        {
            // A locked or unreadable file is inconclusive; the step is skipped and the file
            // continues unchanged.
            Log.Warn($"({contextId}) Could not sniff {filePath.Name} for RMS protection: {classification.Evidence}");
            return new PreparationStepSkipped();
        }

        // A file that was fully sniffed and found unprotected is skipped, and the loaded file
        // flows on unchanged.
        if (!classification.IsRmsProtected)
        {
            Log.Debug($"({contextId}) {filePath.Name} is {classification.Class}: {classification.Evidence}");
            return new PreparationStepSkipped();
        }

        Log.Info($"({contextId}) {filePath.Name} is RMS-protected ({classification.Evidence}); decrypting");
        // Both notices are published only after the sniff confirms protection, so unprotected
        // files never raise the in-flight indicator.
        context.Notices?.Publish(new MipProtectedFileDetected(filePath));
        context.Notices?.Publish(new MipDecryptInFlight(true));
        try
        {
            // Never an interactive prompt for a background / detection-only job; otherwise the user
            // is explicitly waiting, so they may be asked to sign in or consent.
            var result = await opener.DecryptAsync(
                filePath, interactive: !context.IsBackgroundJob, cancellationToken).ConfigureAwait(false);

            switch (result)
            {
                // The sniff and the decryption can disagree, and the later verdict wins; the step
                // is skipped as for any unprotected file.
                case MipOpenResult.NotProtected notProtected:
                    Log.Info($"({contextId}) {filePath.Name} is not RMS-protected after all: {notProtected.Evidence}");
                    return new PreparationStepSkipped();

                case MipOpenResult.Decrypted decrypted:
                    Log.Info($"({contextId}) Decrypted {filePath.Name} " +
                             $"(owner: {decrypted.Protection.Owner ?? "unknown"}, " +
                             $"protection: {decrypted.Protection.ProtectionType ?? "unknown"})");
                    // The plaintext copy is deleted once the compare is done rather than kept
                    // for the cache's lifetime.
                    usedTempFiles.MarkForDeletion(decrypted.Plaintext.ToString());
                    // The result carries the plaintext path together with the format it was
                    // decrypted as.
                    return new MipDecryptedResult(new LocalFile(decrypted.Plaintext), decrypted.DecryptedAs);

                // These typed cases must stay above the bare Failed case, because a switch takes
                // the first pattern that matches.
                case MipOpenResult.Failed { Kind: MipFailureKind.Staging } failed:
                    Log.Warn($"({contextId}) Could not write the decrypted copy of {filePath.Name}: {failed.Cause.Message}");
                    return new PreparationError(
                        $"Could not write the decrypted copy of '{filePath.Name}': {failed.Cause.Message}", failed.Cause);

                case MipOpenResult.Failed { Kind: MipFailureKind.SignInRequired } failed:
                    Log.Warn($"({contextId}) Sign-in required to decrypt {filePath.Name}: {failed.Cause.Message}");
                    return new MipAuthRequiredError(failed.Cause);

                case MipOpenResult.Failed { Kind: MipFailureKind.ConsentRequired } failed:
                    Log.Warn($"({contextId}) Tenant has not consented to Azure Rights Management for " +
                             $"{filePath.Name}: {failed.Cause.Message}");
                    return new MipConsentRequiredError(failed.Cause);

                // This case matches only when Cause is a MipWrongTenantException. Any other
                // WrongTenant failure reaches the generic Failed case and is rethrown.
                case MipOpenResult.Failed { Kind: MipFailureKind.WrongTenant, Cause: MipWrongTenantException wrongTenant } failed:
                    // The file belongs to another tenant than the signed-in identity. Carry the
                    // facts naming both so the message is actionable, not generic.
                    Log.Warn($"({contextId}) {filePath.Name} is protected by tenant {wrongTenant.FileTenantId}, " +
                             $"which {wrongTenant.SignedInAs ?? "no signed-in account"} cannot open: {failed.Cause.Message}");
                    return new MipWrongTenantError(wrongTenant.FileTenantId, wrongTenant.SignedInAs, failed.Cause);

                case MipOpenResult.Failed { Kind: MipFailureKind.AccessDenied } failed:
                    // The signed-in identity lacks a right the command needs. The owner (when the
                    // protection names one) goes into the message for actionable feedback.
                    var denied = failed.Cause as MipAccessDeniedException;
                    Log.Warn($"({contextId}) Insufficient rights on {filePath.Name} " +
                             $"(owner: {denied?.Owner}, missing: {denied?.MissingRight}): {failed.Cause.Message}");
                    return new MipAccessDeniedError(denied?.Owner, denied?.CanView ?? false, failed.Cause);

                case MipOpenResult.Failed { Kind: MipFailureKind.Unsupported } failed:
                    Log.Warn($"({contextId}) MIP declined {filePath.Name}: {failed.Cause.Message}");
                    return new MipUnsupportedError(failed.Cause);

                case MipOpenResult.Failed { Kind: MipFailureKind.Transient } failed:
                    Log.Warn($"({contextId}) Protection service unreachable for {filePath.Name}: {failed.Cause.Message}");
                    return new MipTransientError(failed.Cause);

                case MipOpenResult.Failed failed:
                    // An unclassified failure surfaces generically so it is visible, never as an
                    // accidentally "successful" comparison of the raw ciphertext.
                    Log.Warn($"({contextId}) Unclassified protection failure on {filePath.Name}: {failed.Cause.Message}");
                    // Capture preserves the cause's original stack trace. The following throw only
                    // satisfies the compiler and is never reached.
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failed.Cause).Throw();
                    throw new UnreachableException();

                default:
                    throw new UnreachableException();
            }
        }
        finally
        {
            // Cleared on every exit, abort included, so the in-flight indicator can never freeze.
            context.Notices?.Publish(new MipDecryptInFlight(false));
        }
    }
}
