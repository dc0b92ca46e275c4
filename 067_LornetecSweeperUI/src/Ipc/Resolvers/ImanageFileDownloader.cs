/*
 * Fetches an iManage document's bytes for the caller, signing in first if needed. DownloadAsync
 * calls EnsureSignedInAsync, which marshals EnsureSignedInCore onto the UI thread through the
 * dispatcher. It then looks up the document info to get the file name and version, downloads into
 * a uniquely named temp file, and reads it into memory. The temp file is deleted whether the
 * download succeeds or fails.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Dms.NetDocuments;
using log4net;

namespace Lornetec.Sweeper.UI.Ipc.Resolvers;

/// <summary>
/// Production <see cref="IImanageFileDownloader"/>. <see cref="EnsureSignedInAsync"/> runs
/// the interactive <c>Connect</c> flow on the UI thread via the shared
/// <see cref="IUiDispatcher"/>. <see cref="DownloadAsync"/> runs on the caller's thread,
/// downloads the document to a temp file, reads it and deletes the temp file.
/// </summary>
internal sealed class ImanageFileDownloader : IImanageFileDownloader
{
    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    private readonly IImanageService service;
    private readonly IUiDispatcher uiDispatcher;

    public ImanageFileDownloader(IImanageService service, IUiDispatcher uiDispatcher)
    {
        this.service = service;
        this.uiDispatcher = uiDispatcher;
    }

    public Task<bool> EnsureSignedInAsync(CancellationToken ct)
    {
        // Cancellation is checked only before dispatching; once EnsureSignedInCore runs on the UI
        // thread, the token is not observed.
        ct.ThrowIfCancellationRequested();
        return uiDispatcher.InvokeAsync(EnsureSignedInCore);
    }

    public async Task<DownloadedFile> DownloadAsync(
        string library, long documentNumber, long? versionNumber, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        if (!await EnsureSignedInAsync(ct).ConfigureAwait(false))
        {
            throw new NotSignedInException("Not signed in to iManage.");
        }

        // For example, library "LIB", document 1234 and version 2 give "LIB!1234.2", and with no
        // version the result is "LIB!1234".
        string refString = versionNumber.HasValue
            ? $"{library}!{documentNumber}.{versionNumber.Value}"
            : $"{library}!{documentNumber}";

        var info = await service.GetDocumentInfoAsync(library, refString, ct).ConfigureAwait(false);
        // Any non-success result throws, using the failure's message when there is one and generic
        // text otherwise.
        if (info is not ImanageSuccess<IImanageDocumentInfo> infoOk)
        {
            throw new InvalidOperationException(
                (info as ImanageFailure<IImanageDocumentInfo>)?.ErrorMessage ?? "iManage GetDocumentInfo failed");
        }

        string filename = infoOk.Result.Name + "." + infoOk.Result.Extension;
        // With no version requested, the version from the document info is used, and it is
        // returned in the DownloadedFile.
        long effectiveVersion = versionNumber ?? infoOk.Result.Version;

        var fd = ImanageFileDescriptor.FromRestDocument(
            fileName: filename,
            library: library,
            documentNumber: documentNumber,
            versionNumber: effectiveVersion);

        // The GUID keeps concurrent downloads of the same file from sharing a path, and the
        // trailing name keeps the extension.
        string tmp = Path.Combine(Path.GetTempPath(), $"ZaldeRex-imanage-{Guid.NewGuid():N}-{filename}");
        try
        {
            var dl = await service.DownloadFileAsync(fd, tmp, ct).ConfigureAwait(false);
            if (dl is not ImanageSuccess)
            {
                throw new InvalidOperationException(
                    (dl as ImanageFailure)?.ErrorMessage ?? "iManage download failed");
            }

            // The bytes are read fully into memory before the finally block deletes the file.
            byte[] bytes = File.ReadAllBytes(tmp);
            return new DownloadedFile(filename, bytes, effectiveVersion, null);
        }
        finally
        {
            DeleteQuietly(tmp);
        }
    }

    private bool EnsureSignedInCore()
    {
        // An existing connection skips Connect entirely.
        if (service.Connected)
        {
            return true;
        }

        try
        {
            // Exceptions are logged and turned into false, so DownloadAsync reports
            // NotSignedInException instead of the Connect error.
            return service.Connect(null).Succeeded;
        }
        catch (Exception ex)
        {
            logger.Warn("[Downloader] iManage interactive Connect failed.", ex);
            return false;
        }
    }

    private static void DeleteQuietly(string path)
    {
        try
        {
            // Delete failures are only logged, so cleanup never replaces the download's result or
            // exception.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            logger.Warn("Failed to delete temp file " + path + ": " + ex.Message);
        }
    }
}
