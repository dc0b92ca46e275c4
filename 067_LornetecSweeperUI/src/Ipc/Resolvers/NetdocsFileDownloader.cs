using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.NetDocuments;
using Lornetec.Dms.NetDocuments.Api;
using log4net;

namespace Lornetec.Sweeper.UI.Ipc.Resolvers;

/// <summary>
/// Production <see cref="INetdocsFileDownloader"/>: talks to the NetDocs REST API and the host's
/// existing NetDocs session. The sign-in check goes through <see cref="IUiDispatcher"/> so it
/// runs on the UI thread.
/// </summary>
internal sealed class NetdocsFileDownloader : INetdocsFileDownloader
{
    private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

    private readonly INetDocsSession _session;
    private readonly NetDocsApiV1Documents _api;
    private readonly IUiDispatcher _uiDispatcher;

    public NetdocsFileDownloader(
        INetDocsSession session,
        NetDocsApiV1Documents api,
        IUiDispatcher uiDispatcher)
    {
        _session = session;
        _api = api;
        _uiDispatcher = uiDispatcher;
    }

    public Task<bool> EnsureSignedInAsync(CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        // The sign-in check may show a login prompt, so it is marshalled to the UI thread.
        return _uiDispatcher.InvokeAsync(NetdocsCheckSignedIn);
    }

    /// <summary>
    /// Resolves the output filename via the NetDocs REST metadata call, fetches the version
    /// label when none was supplied, then downloads the document content.
    /// </summary>
    public async Task<DownloadedFile> DownloadAsync(string documentId, int? versionNumber, string? versionRealHint, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        if (!await EnsureSignedInAsync(ct).ConfigureAwait(false))
        {
            throw new NotSignedInException("NetDocs is not connected.");
        }

        // Metadata lookup drives the output filename [name].[extension]. A missing document or
        // missing metadata is fatal.
        var info = await _api.GetDocumentInfoAsync(documentId).ConfigureAwait(false)
            ?? throw new InvalidOperationException($"NetDocuments document not found: {documentId}");

        var standardAttributes = info.StandardAttributes
            ?? throw new InvalidOperationException($"NetDocuments returned no metadata for {documentId}");
        
        // A blank name falls back to the document id, so the file name is never empty.
        var baseName = string.IsNullOrWhiteSpace(standardAttributes.Name) ? documentId : standardAttributes.Name!;
        
        var extension = standardAttributes.Extension;
        // An empty extension gives a bare name, for example "Memo" instead of "Memo.".
        var fileName = string.IsNullOrWhiteSpace(extension) ? baseName : $"{baseName}.{extension}";

        // Fetch the version label when the caller has none. Label fetch failure degrades to
        // the no-label variant so a metadata hiccup never blocks the download.
        var realLabel = string.IsNullOrEmpty(versionRealHint) ? null : versionRealHint;
        if (realLabel == null && versionNumber.HasValue)
        {
            try
            {
                // Only reached when no hint was given and a version number exists; a null version
                // number downloads with no label.
                realLabel = await _api.GetVersionLabelAsync(documentId, versionNumber.Value).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Warn($"Failed to fetch version label for {documentId} v{versionNumber.Value}", ex);
            }
        }

        // Read the downloaded temp file into memory, then delete it.
        var localFile = await _api.DownloadDocumentAsync(documentId, versionNumber).ConfigureAwait(false);
        var tempFilePath = localFile.FilePath;

        try
        {
            var content = await File.ReadAllBytesAsync(tempFilePath, ct).ConfigureAwait(false);
            // The whole document is held in memory; the temp file cannot be relied on after this
            // method returns.
            return new DownloadedFile(fileName, content, Version: null, DisplayVersion: realLabel);
        }
        finally
        {
            // Deletion errors are logged, not thrown, so a cleanup failure never replaces the
            // returned file or the original exception.
            try { if (File.Exists(tempFilePath)) File.Delete(tempFilePath); }
            catch (Exception ex) { Logger.Warn($"Failed to delete temp file {tempFilePath}: {ex.Message}"); }
        }
    }

    // --- private UI-thread helpers ---

    private bool NetdocsCheckSignedIn()
    {
        try
        {
            // Without the NetDocs install there is no session to use, so the check reports not
            // signed in instead of throwing.
            if (!NetDocsService.IsNetDocInstalled())
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            Logger.Warn($"NetDocs install check failed: {ex.Message}");
            return false;
        }

        // An existing access token counts as signed in without any call to the service.
        if (!string.IsNullOrEmpty(_session.AccessToken))
        {
            return true;
        }

        // Login() may throw; swallow and report "not signed in".
        try
        {
            // Initialize runs before Login on every interactive attempt; success is judged only by
            // whether a token exists afterwards.
            _session.Initialize();
            _session.Login();
            return !string.IsNullOrEmpty(_session.AccessToken);
        }
        catch (Exception ex)
        {
            Logger.Warn("[Downloader] NetDocs interactive Login failed.", ex);
            return false;
        }
    }
}
