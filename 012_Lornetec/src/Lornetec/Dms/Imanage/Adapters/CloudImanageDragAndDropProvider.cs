/*
 * Turns a drag-and-drop data object into iManage file descriptors by finding web links in it and
 * resolving each one through the document service. GetUrlsFromDropPayload takes URLs from the
 * first clipboard format that yields any. TryCreate reduces each URL to its last path segment.
 * TryBuildFileFromDecodedPath matches that segment, looks up the document's name and extension,
 * and builds the descriptor. Links that fail any step are skipped, and the call succeeds only if
 * at least one file is built.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetFramework;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Imanage.Adapters;

public class CloudImanageDragAndDropProvider(IImanageService imanageService, IImanageEndpointProvider endpointProvider)
    : IDragAndDropProvider
{
    private readonly IImanageService imanageService = imanageService;
    private readonly IImanageEndpointProvider endpointProvider = endpointProvider;

    /// <summary>
    /// Matches a decoded segment such as "Contracts!1234.5", giving library "Contracts", document
    /// 1234 and version 5; the library part cannot contain '!' or '/'.
    /// </summary>
    private static readonly Regex DownloadUrlRegex = new Regex(
        @"^(?<LibraryName>[^!\/]+)!(?<DocumentNumber>\d+)\.(?<VersionNumber>\d+)$",
        RegexOptions.Compiled);

    /// <summary>
    /// True only with two or more configured server URLs; a null list compares as false, so no
    /// hostname is recorded.
    /// </summary>
    private bool ShouldIncludeServerHostname() => endpointProvider.GetAllServerUrls()?.Count > 1;

    public bool TryCreate(IDataObject dataObject, out IList<IInputFile>? inputFiles)
    {
        inputFiles = null;

        var urls = GetUrlsFromDropPayload(dataObject).ToList();
        if (urls.Count == 0) return false;

        var inputFilesList = new List<IInputFile>();

        foreach (var url in urls)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                var lastSegment = uri.Segments.LastOrDefault(seg => seg != "/");
                if (!string.IsNullOrWhiteSpace(lastSegment))
                {
                    // Unescaping lets a percent-encoded '!' or library name still match the
                    // download pattern.
                    var decoded = Uri.UnescapeDataString(lastSegment.Trim('/'));
                    if (TryBuildFileFromDecodedPath(decoded, uri, out var file) && file is not null)
                    {
                        inputFilesList.Add(file);
                    }
                }
            }
        }

        // URLs were found but none resolved to a document, so the call fails with inputFiles left
        // null.
        if (inputFilesList.Count == 0) return false;

        inputFiles = inputFilesList;
        return true;
    }

    /// <summary>
    /// Formats are tried in a fixed order: URL, then HTML, then plain text. The first one that
    /// produces any http or https URL wins, and later formats are ignored.
    /// </summary>
    private static IEnumerable<string> GetUrlsFromDropPayload(IDataObject dataObject)
    {
        foreach (var key in new[] { "UniformResourceLocatorW", "UniformResourceLocator" })
        {
            if (dataObject.GetDataPresent(key) && dataObject.GetData(key) is string urlLine && !string.IsNullOrWhiteSpace(urlLine))
            {
                var items = SplitIntoUrls(urlLine).ToList();
                if (items.Count > 0) return items;
            }
        }

        if (dataObject.GetDataPresent(DataFormats.Html) &&
            dataObject.GetData(DataFormats.Html) is string html &&
            !string.IsNullOrWhiteSpace(html))
        {
            var hrefItems = ExtractHrefs(html).ToList();
            if (hrefItems.Count > 0) return hrefItems;
        }

        foreach (var key in new[] { DataFormats.UnicodeText, DataFormats.Text })
        {
            if (dataObject.GetDataPresent(key) && dataObject.GetData(key) is string t && !string.IsNullOrWhiteSpace(t))
            {
                var items = SplitIntoUrls(t).ToList();
                if (items.Count > 0) return items;
            }
        }

        return Enumerable.Empty<string>();
    }

    private static IEnumerable<string> SplitIntoUrls(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) yield break;

        var normalized = raw.Replace("\r", " ").Replace("\n", " ");
        var parts = Regex.Split(normalized, @"[,\s]+");
        foreach (var p in parts)
        {
            if (string.IsNullOrWhiteSpace(p)) continue;
            // Each piece is unescaped and stripped of trailing punctuation such as ')' or '.', and
            // only absolute http or https URIs are kept.
            if (Uri.TryCreate(Uri.UnescapeDataString(p.Trim()).Trim().TrimEnd('.', ',', ';', ')', ']', '>', '"', '\''), UriKind.Absolute, out var u) &&
                (u.Scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) || u.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)))
            {
                yield return u.ToString();
            }
        }
    }

    private static IEnumerable<string> ExtractHrefs(string html)
    {
        // Only quoted href values are captured; Uri.Scheme is lower-case, so the plain comparison
        // below accepts any casing of the scheme.
        foreach (Match match in Regex.Matches(html, @"href\s*=\s*[""'](?<u>[^""']+)[""']", RegexOptions.IgnoreCase))
        {
            if (Uri.TryCreate(match.Groups["u"].Value, UriKind.Absolute, out var u) &&
                (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps))
            {
                yield return u.ToString();
            }
        }
    }

    private bool TryBuildFileFromDecodedPath(string decodedLastSegment, Uri uri, out ImanageFileDescriptor? file)
    {
        file = null;

        var match = DownloadUrlRegex.Match(decodedLastSegment);
        if (!match.Success) return false;

        var libraryName = match.Groups["LibraryName"].Value;

        // NumberStyles.None allows digits only; a number above int.MaxValue fails the parse and
        // the link is skipped.
        if (!int.TryParse(match.Groups["DocumentNumber"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var documentNumber))
            return false;

        if (!int.TryParse(match.Groups["VersionNumber"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var version))
            return false;

        var downloadUrl = decodedLastSegment;
        // The decoded segment itself is sent as the download URL; any result that is not a success
        // type becomes null and the link is skipped.
        var documentInfo = imanageService.GetDocumentInfo(libraryName, downloadUrl) as ImanageSuccess<Models.IImanageDocumentInfo>;

        if (documentInfo is null)
        {
            return false;
        }

        string? serverHostname = null;
        if (ShouldIncludeServerHostname())
        {
            serverHostname = uri.Host;
        }

        // Name and extension come from the service, so "Memo" and "docx" give "Memo.docx"; the
        // tenant is the link's host only when several servers are configured.
        file = new ImanageFileDescriptor(
            FileName.Parse(documentInfo.Result.Name + "." + documentInfo.Result.Extension),
            libraryName,
            documentNumber,
            version,
            tenant: serverHostname);
        return true;
    }
}
