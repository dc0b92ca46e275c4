using System;
using System.IO;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Text;
using log4net;

namespace Lornetec.Dms.Imanage.Adapters;

/// <summary>
/// Resolves local file paths in imanage Work's local cache directory to the imanage document behind them.
/// </summary>
public class ImanageLocalFileResolver : IInputResourceIdentifierResolver
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ImanageLocalFileResolver));

    // imanage Work's cache directory
    private static readonly string ImanageWorkFolder = ResolveWorkCacheFolder();

    /// <summary>
    /// Identifies this resolver as the Imanage source.
    /// </summary>
    public FileSource Source => FileSource.Imanage;

    private readonly IImanageService _imanageService;

    /// <summary>Constructor.</summary>
    public ImanageLocalFileResolver(IImanageService imanageService)
    {
        _imanageService = imanageService;
    }

    /// <summary>
    /// Determines whether this resolver can handle the specified resource identifier, i.e. whether it is a local file
    /// path in imanage Work's cache directory.
    /// </summary>
    public bool CanHandle(string resourceIdentifier)
    {
        if (string.IsNullOrWhiteSpace(ImanageWorkFolder))
        {
            return false;
        }

        if (!resourceIdentifier.IsLocalAbsolutePath())
        {
            return false;
        }

        // Normalize separators since the iManage Work folder uses Windows-style separators
        var normalized = resourceIdentifier.Replace('/', System.IO.Path.DirectorySeparatorChar);
        // The folder ends with a separator, so a sibling folder such as "Work2" does not match.
        if (!normalized.StartsWith(ImanageWorkFolder, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return File.Exists(resourceIdentifier);
    }

    /// <summary>
    /// Resolves the specified resource identifier into a loadable file.
    /// </summary>
    /// <param name="resourceIdentifier">A local file path within imanage Work's cache directory.</param>
    /// <returns>An <see cref="IInputFile"/> describing the iManage document, or
    /// <c>null</c> if the file cannot be matched to an iManage document.</returns>
    public IInputFile Resolve(string resourceIdentifier)
    {
        // Repeats the CanHandle checks because Resolve can be called without it and the file may
        // have gone since.
        if (!CanHandle(resourceIdentifier))
        {
            return null;
        }

        var fileName = System.IO.Path.GetFileName(resourceIdentifier);
        var (docId, versionId) = ParseDocumentId(fileName);

        // A negative id is ParseDocumentId's signal that the file name holds no usable id.
        if (docId < 0)
        {
            Log.Warn("Could not extract iManage document ID from '" + fileName + "'");
            return null;
        }

        Log.Info($"Detected iManage Work cache file: {LinkRedaction.ForLog(resourceIdentifier)} (doc={docId}, ver={versionId})");

        // Look up the document in iManage by its unique IDs
        var lookupResult = _imanageService.LookupDocumentById(docId, versionId);

        // Any non-success result, including a cancel, is logged and resolved to nothing.
        if (lookupResult is not ImanageSuccess<(ImanageFileDescriptor Document, Models.IImanageDocumentInfo Info)> {
                Result: var (document, documentInfo)
            })
        {
            Log.Warn($"iManage lookup failed for doc {docId}: {(lookupResult as ImanageFailure)?.ErrorMessage}");
            return null;
        }

        var localWriteUtc = File.GetLastWriteTimeUtc(resourceIdentifier);
        var serverEditUtc = documentInfo.EditDate.ToUniversalTime();
        // The local file's last write time is compared with the server edit time so that unsaved
        // edits in the cache are not replaced by the server copy.
        var preferred = PreferLocalCopy(document, resourceIdentifier, localWriteUtc, serverEditUtc);
        if (preferred.LocalFilePath != null)
        {
            Log.Info("Local file is newer than server version, using local copy");
            return preferred;
        }

        Log.Info($"Resolved to iManage document: {document.Library}!{document.DocumentNumber}.{document.VersionNumber}");
        return preferred;
    }

    /// <summary>
    /// Returns a descriptor opened from imanage Work's cache when the local copy is newer than the DMS record.
    /// Setting <see cref="ImanageFileDescriptor.LocalFilePath"/> makes the input loader copy the local file (see
    /// <c>ImanageInputFileLoader.LoadAsync</c>).
    /// </summary>
    internal static ImanageFileDescriptor PreferLocalCopy(
        ImanageFileDescriptor descriptor,
        string localFilePath,
        DateTime localWriteUtc,
        DateTime serverEditUtc)
    {
        // On equal times the server copy wins; only a strictly newer local write sets a local
        // path.
        if (localWriteUtc <= serverEditUtc)
        {
            return descriptor;
        }

        // A copy of the record is returned with the local path set, and the descriptor passed in
        // is left unchanged.
        return descriptor with { LocalFilePath = new FilePath(localFilePath) };
    }

    /// <summary>
    /// Parses iManage Work cache filenames like: "N2-jlytl(1570).DOC", "IMANAGE_Privileged(29648.1).docx"
    /// by taking the number inside the parentheses, returned as a (docId, versionId) tuple. Version ID is
    /// optional and may be null.
    /// Returns a tuple with a negative DocId if none found.
    /// </summary>
    public static (long DocId, long? VersionId) ParseDocumentId(string fileName)
    {
        var nameNoExt = System.IO.Path.GetFileNameWithoutExtension(fileName);

        // The last pair of parentheses is used, so "a(1) b(1570).doc" gives 1570.
        var lastClose = nameNoExt.LastIndexOf(')');
        if (lastClose < 0)
        {
            return (-1, null);
        }

        var lastOpen = nameNoExt.LastIndexOf('(', lastClose);
        // Empty parentheses "()" and a missing '(' both give -1.
        if (lastOpen < 0 || lastOpen >= lastClose - 1)
        {
            return (-1, null);
        }

        var inner = nameNoExt.Substring(lastOpen + 1, lastClose - lastOpen - 1);

        // If it contains '.', split into doc.version
        var dotIdx = inner.IndexOf('.');
        // With no '.', for example "(1570)", this gives document 1570 and no version.
        if (dotIdx < 0)
        {
            // Just a doc ID
            return long.TryParse(inner, out var didOnly) ? (didOnly, null) : (-1, null);
        }

        // doc.version
        var docPart = inner.Substring(0, dotIdx);
        // With "29648.1" this gives document 29648 and version 1; a dotted value with either half
        // not numeric gives -1.
        var verPart = inner.Substring(dotIdx + 1);

        if (!long.TryParse(docPart, out var docId) || !long.TryParse(verPart, out var versionId))
        {
            return (-1, null);
        }

        return (docId, versionId);
    }

    /// <summary>
    /// Any failure reading the special folder gives an empty path, which turns this resolver off
    /// instead of failing startup.
    /// </summary>
    private static string ResolveWorkCacheFolder()
    {
        try
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (string.IsNullOrEmpty(appData))
            {
                return string.Empty;
            }

            return System.IO.Path.Combine(appData, "iManage", "Work") + System.IO.Path.DirectorySeparatorChar;
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }
}
