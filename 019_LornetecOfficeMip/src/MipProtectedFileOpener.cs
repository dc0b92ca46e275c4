namespace Lornetec.Office.Mip;

using Lornetec.Identity;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Logging;
using log4net;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;

/// <summary>
/// The single entry point for opening a Purview/MIP-protected file.
///
/// Open flow lives here — create a fresh staging directory, ask the injected
/// <see cref="IMipDecryptService"/> for a decrypted copy, rename that copy to the source's
/// file name, and wrap the outcome in a <see cref="MipOpenResult"/>. The temp directory is
/// returned to the caller for cleanup. What the decrypted copy feeds downstream is the
/// caller's concern; this class owns only the "open a protected file → a renamed temp copy" flow.
/// </summary>
public sealed class MipProtectedFileOpener
{
    private static readonly ILog log = LogManager.GetLogger(typeof(MipProtectedFileOpener));

    private readonly Func<IMipDecryptService> decryptService;
    private readonly Func<Directory> stageTargetDirectory;
    private readonly Func<nint> resolveParentWindow;

    /// <param name="decryptService">Resolves the decrypt service on demand.</param>
    /// <param name="stageTargetDirectory">Produces the staging directory each decrypt runs in;
    /// defaults to a fresh writable temp directory. Hook point for tests.</param>
    /// <param name="resolveParentWindow">Resolves the interactive-sign-in window handle; defaults
    /// to <see cref="IdentityParentWindow.ResolveMainWindowHandle"/>.</param>
    public MipProtectedFileOpener(
        Func<IMipDecryptService> decryptService,
        Func<Directory> stageTargetDirectory = null,
        Func<nint> resolveParentWindow = null)
    {
        this.decryptService = decryptService;
        // A new staging directory per call keeps each decrypted copy apart from earlier ones, so
        // the caller can delete one without touching another.
        this.stageTargetDirectory = stageTargetDirectory ??
            (() => TempFileFactory.Default.GetNewTempDirectory().EnsureWritable());
        this.resolveParentWindow = resolveParentWindow ?? IdentityParentWindow.ResolveMainWindowHandle;
    }

    /// <summary>
    /// Header-only Purview classification of <paramref name="source"/>. Unreadable/locked files
    /// classify as <see cref="MipFileClass.Unknown"/> with <see cref="MipClassification.Readable"/> false.
    /// </summary>
    public static MipClassification Classify(FilePath source)
    {
        try
        {
            var result = MipSniffer.Classify(source.ToString());
            return new MipClassification(result.Class, result.Evidence, SniffCompleted: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return new MipClassification(MipFileClass.Unknown, ex.Message, SniffCompleted: false);
        }
    }

    /// <summary>
    /// Maps every expected failure to a result instead of throwing; cancellation and exceptions
    /// outside the caught types still propagate.
    /// </summary>
    public async Task<MipOpenResult> DecryptAsync(
        FilePath source, bool interactive, CancellationToken ct)
    {
        // The parent window handle is resolved on every call, even for background sign-in.
        var auth = interactive
            ? IdentityAuthContext.Interactive(resolveParentWindow())
            : IdentityAuthContext.Background(resolveParentWindow());

        try
        {
            var targetDir = stageTargetDirectory();
            var result = await decryptService().DecryptToTempAsync(
                (string)source,
                new MipRequestContext { Auth = auth, TargetDirectory = (string)targetDir },
                ct).ConfigureAwait(false);

            // A failed rename is not an error: the result then points at whatever name the decrypt
            // service chose.
            var protectedAt = RenameToSourceName(result.DecryptedPath, targetDir, source.Name);
            return new MipOpenResult.Decrypted(
                protectedAt, targetDir, result.Protection, result.DecryptedAs);
        }
        catch (MipAuthRequiredException ex)
        {
            return new MipOpenResult.Failed(MipFailureKind.SignInRequired, ex);
        }
        catch (MipConsentRequiredException ex)
        {
            return new MipOpenResult.Failed(MipFailureKind.ConsentRequired, ex);
        }
        catch (MipWrongTenantException ex)
        {
            return new MipOpenResult.Failed(MipFailureKind.WrongTenant, ex);
        }
        catch (MipAccessDeniedException ex)
        {
            return new MipOpenResult.Failed(MipFailureKind.AccessDenied, ex);
        }
        catch (MipTransientException ex)
        {
            return new MipOpenResult.Failed(MipFailureKind.Transient, ex);
        }
        catch (MipNotProtectedException ex)
        {
            return new MipOpenResult.NotProtected(ex.Message);
        }
        catch (MipNotSupportedException ex)
        {
            return new MipOpenResult.Failed(MipFailureKind.Unsupported, ex);
        }
        catch (MipException ex)
        {
            return new MipOpenResult.Failed(MipFailureKind.Unclassified, ex);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return new MipOpenResult.Failed(MipFailureKind.Staging, ex);
        }
    }

    private static FilePath RenameToSourceName(
        string decryptedPath, Directory directory, FileName sourceName)
    {
        var target = directory / sourceName;
        // Case-insensitive because the staging directory sits on a file system where names
        // differing only in case are taken to be the same file.
        if (string.Equals(decryptedPath, (string)target, StringComparison.OrdinalIgnoreCase))
        {
            return target;
        }

        try
        {
            // Overwrite is needed when a file with the source's name already exists in the staging
            // directory.
            System.IO.File.Move(decryptedPath, (string)target, overwrite: true);
            return target;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            log.Warn(
                $"Could not rename decrypted file to '{LogSanitizer.LogFileName(sourceName.ToString())}': {ex.Message}");
            return new FilePath(decryptedPath);
        }
    }
}
