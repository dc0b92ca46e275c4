/*
 * Builds iManage file descriptors from the Unicode text of a drop without asking the document
 * service. The text is split on CRLF into items, and each item must be a file name and a URL
 * separated by a single line feed. The URL's path must end in library!document.version. The name
 * is made Windows-friendly, and the hostname is kept as the tenant only when several servers are
 * configured.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetFramework;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Imanage.Adapters;

public class LegacyImanageDragAndDropProvider : IDragAndDropProvider
{
    private static readonly Regex DownloadUrlRegex =
        new Regex(@"^[^\n]+/(?<LibraryName>.*)!(?<DocumentNumber>\d+)\.(?<VersionNumber>\d+)$");

    private readonly IImanageEndpointProvider endpointProvider;

    public LegacyImanageDragAndDropProvider(IImanageEndpointProvider endpointProvider)
    {
        this.endpointProvider = endpointProvider;
    }

    private bool ShouldIncludeServerHostname() => endpointProvider.GetAllServerUrls()?.Count > 1;

    public bool TryCreate(IDataObject dataObject, out IList<IInputFile>? inputFiles)
    {
        inputFiles = null;

        // Only Unicode text is read; a drop without it is rejected at once.
        if (!dataObject.GetDataPresent(DataFormats.UnicodeText)) return false;

        var dropString = (string)dataObject.GetData(DataFormats.UnicodeText).AssertNotNull();

        var dropItems = ParseUnicodeDropString(dropString).ToList();

        if (!dropItems.Any()) return false;

        inputFiles = dropItems;
        return true;
    }

    private IEnumerable<IInputFile> ParseUnicodeDropString(string dropString)
    {
        const string newLineDelimiter = "\r\n";
        // Blank lines between items are dropped, and an item that fails to parse is skipped rather
        // than failing the whole drop.
        var strings = dropString.Split(new[] { newLineDelimiter }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var dropItem in strings)
        {
            if (TryBuildFileFromString(dropItem, out var file))
            {
                yield return file!;
            }
        }
    }

    private bool TryBuildFileFromString(string copiedString, out ImanageFileDescriptor? file)
    {
        file = null;
        // Requires exactly one line feed in the item, with the name before it and the URL after
        // it.
        if (copiedString.Split('\n').Length != 2) return false;

        var fileName = copiedString.Split('\n')[0];
        var url = copiedString.Split('\n')[1];

        var windowsFriendlyFileName = fileName.ToWindowsFriendlyFileName();
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return false;

        // AbsoluteUri keeps percent-escapes, so the library name is taken in its escaped form.
        var documentPath = uri.AbsoluteUri;
        var match = DownloadUrlRegex.Match(documentPath);
        if (!match.Success) return false;

        var groups = match.Groups;
        if (!int.TryParse(groups["DocumentNumber"].Value, NumberStyles.None, CultureInfo.InvariantCulture,
            out var documentNumber)) return false;

        if (!int.TryParse(groups["VersionNumber"].Value, NumberStyles.None, CultureInfo.InvariantCulture,
            out var version)) return false;

        string? serverHostname = null;
        if (ShouldIncludeServerHostname())
        {
            serverHostname = uri.Host;
        }

        file = new ImanageFileDescriptor(windowsFriendlyFileName,
            groups["LibraryName"].Value,
            documentNumber,
            version,
            tenant: serverHostname);

        return true;
    }
}
