/*
 * Turns a browser drag of one or more iManage cloud links into input files. TryCreate asks
 * UrlCandidatesInPriorityOrder for URL strings, which come only from the first clipboard format
 * that yields any absolute http or https URL; LooseLineAndUrlScan handles the URL and plain-text
 * formats and ExtractHrefUrls handles HTML. For each URL the last path segment is unescaped and
 * passed to TryResolveDocMgmtFile. That method checks the segment's shape against
 * VersionedNameRegex, looks the document up through the injected service and builds a descriptor
 * carrying a tenant hint derived from the dropped URL.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetFramework;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Windows.Imanage
{
    /// <summary>
    /// Extracts iManage cloud files from drag-and-drop packages (browser drag).
    ///
    /// Browsers may expose several clipboard formats for a dragged link. We probe them in a fixed order
    /// (URL formats, HTML <c>href</c> attributes, plain text) and take all absolute <c>http</c>/<c>https</c> URLs
    /// from the first format that yields any. The last path segment of each URL
    /// (<c>LibraryName!docnum.version</c>) is resolved via <see cref="IImanageService"/>.
    /// </summary>
    public class CloudImanageDragAndDropProvider : IDragAndDropProvider
    {
        private readonly IImanageService _imanageService;
        private readonly IImanageEndpointProvider _endpointProvider;

        /// <summary>
        /// Anchored, so the whole segment must match: "ACTIVE!123.4" gives library ACTIVE, document
        /// 123, version 4. "ACTIVE!123", "a/b!1.2" and "ACTIVE!1.2.3" all fail, because the library
        /// part may contain neither '!' nor '/' and exactly one dot-separated version must follow
        /// the digits.
        /// </summary>
        private static readonly Regex VersionedNameRegex = new Regex(
            @"^(?<LibraryName>[^!\/]+)!(?<DocumentNumber>\d+)\.(?<VersionNumber>\d+)$", RegexOptions.Compiled);

        public CloudImanageDragAndDropProvider(IImanageService imanageService, IImanageEndpointProvider endpointProvider)
        {
            _imanageService = imanageService;
            _endpointProvider = endpointProvider;
        }

        public bool TryCreate(IDataObject dataObject, out IList<IInputFile> inputFiles)
        {
            // Stays null on every false return, so callers should read it only after true.
            inputFiles = null;

            // Materialised once so the emptiness check and the loop below do not enumerate the
            // clipboard twice.
            List<string> urlCandidates = UrlCandidatesInPriorityOrder(dataObject).ToList();
            if (urlCandidates.Count == 0)
            {
                return false;
            }

            var files = new List<IInputFile>();
            foreach (string raw in urlCandidates)
            {
                // Parsing again gives the Uri needed for its segments and for the tenant hint; an
                // unparsable candidate is skipped rather than failing the whole drop.
                if (!Uri.TryCreate(raw, UriKind.Absolute, out var dropped))
                {
                    continue;
                }

                string last = dropped.Segments.LastOrDefault(seg => seg != "/");
                if (string.IsNullOrWhiteSpace(last))
                {
                    continue;
                }

                // Trimming the slash and unescaping turns "My%20Lib!5.1/" into "My Lib!5.1", so
                // the regex sees the library name as typed.
                string idText = Uri.UnescapeDataString(last.Trim('/'));
                // Each URL is resolved independently, and duplicates are not merged, so the same
                // link dropped twice yields two descriptors.
                if (TryResolveDocMgmtFile(idText, dropped, out var file))
                {
                    files.Add(file);
                }
            }

            // URLs may have been found without any of them naming a resolvable document; the drop
            // is then declined and inputFiles stays null.
            if (files.Count == 0)
            {
                return false;
            }

            inputFiles = files;
            return true;
        }

        /// <summary>Grab the highest-priority clipboard slot that contains URL-shaped text.</summary>
        private static IEnumerable<string> UrlCandidatesInPriorityOrder(IDataObject dataObject)
        {
            // The Unicode URL format is tried before the ANSI one. Only the first format producing
            // at least one http(s) URL is used, so later formats are never read, even if they hold
            // more links.
            foreach (string name in new[] { "UniformResourceLocatorW", "UniformResourceLocator" })
            {
                if (!dataObject.GetDataPresent(name))
                {
                    continue;
                }

                if (dataObject.GetData(name) is not string raw || string.IsNullOrWhiteSpace(raw))
                {
                    continue;
                }

                List<string> urls = LooseLineAndUrlScan(raw).ToList();
                if (urls.Count > 0)
                {
                    return urls;
                }
            }

            // Reached only when neither URL format yielded a URL; relative hrefs are dropped by
            // the absolute-URI check in ExtractHrefUrls.
            if (dataObject.GetDataPresent(DataFormats.Html))
            {
                string html = dataObject.GetData(DataFormats.Html) as string;
                if (!string.IsNullOrWhiteSpace(html))
                {
                    List<string> urls = ExtractHrefUrls(html).ToList();
                    if (urls.Count > 0)
                    {
                        return urls;
                    }
                }
            }

            // Plain text is the last resort; an empty result here makes TryCreate return false.
            foreach (string name in new[] { DataFormats.UnicodeText, DataFormats.Text })
            {
                if (!dataObject.GetDataPresent(name))
                {
                    continue;
                }

                if (dataObject.GetData(name) is not string blob || string.IsNullOrWhiteSpace(blob))
                {
                    continue;
                }

                List<string> urls = LooseLineAndUrlScan(blob).ToList();
                if (urls.Count > 0)
                {
                    return urls;
                }
            }

            return Enumerable.Empty<string>();
        }

        /// <summary>Split on whitespace and commas; drop punctuation often glued to pasted URLs.</summary>
        private static IEnumerable<string> LooseLineAndUrlScan(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                yield break;
            }

            string normalized = raw.Replace("\r", " ").Replace("\n", " ");
            string[] chunks = Regex.Split(normalized, @"[,\s]+");
            foreach (string chunk in chunks)
            {
                string piece = chunk?.Trim();
                if (string.IsNullOrWhiteSpace(piece))
                {
                    continue;
                }

                // Unescaping happens before the trailing-punctuation trim, so an encoded ")" or
                // "." at the end is removed as well.
                piece = Uri.UnescapeDataString(piece);
                piece = piece.Trim().TrimEnd('.', ',', ';', ')', ']', '>', '"', '\'');

                if (!Uri.TryCreate(piece, UriKind.Absolute, out Uri u))
                {
                    continue;
                }

                // Other absolute schemes, such as file or mailto, are dropped.
                if (!u.Scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)
                    && !u.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                yield return u.ToString();
            }
        }

        private static IEnumerable<string> ExtractHrefUrls(string html)
        {
            // Only quoted href values match; unquoted attributes are ignored, and relative targets
            // fail the absolute parse below.
            foreach (Match m in Regex.Matches(
                         html,
                         @"href\s*=\s*[""'](?<u>[^""']+)[""']",
                         RegexOptions.IgnoreCase))
            {
                if (!Uri.TryCreate(m.Groups["u"].Value, UriKind.Absolute, out Uri u))
                {
                    continue;
                }

                if (u.Scheme != Uri.UriSchemeHttp && u.Scheme != Uri.UriSchemeHttps)
                {
                    continue;
                }

                yield return u.ToString();
            }
        }

        private bool TryResolveDocMgmtFile(string nameDotVersionish, Uri dropped, out ImanageFileDescriptor file)
        {
            file = null;
            Match m = VersionedNameRegex.Match(nameDotVersionish);
            if (!m.Success)
            {
                return false;
            }

            string libraryDisplayName = m.Groups["LibraryName"].Value;
            // \d also matches non-ASCII digits, and a long digit run overflows int, so the regex
            // can succeed while these parses fail; either case rejects the segment.
            if (!int.TryParse(
                    m.Groups["DocumentNumber"].Value,
                    NumberStyles.None,
                    CultureInfo.InvariantCulture,
                    out int docNum))
            {
                return false;
            }

            if (!int.TryParse(
                    m.Groups["VersionNumber"].Value,
                    NumberStyles.None,
                    CultureInfo.InvariantCulture,
                    out int verNum))
            {
                return false;
            }

            // The service is queried with the full "Library!doc.version" text, not with the parsed
            // document number alone.
            string imanageDocNum = nameDotVersionish;
            var info =
                _imanageService.GetDocumentInfo(libraryDisplayName, imanageDocNum);
            // Any result that is not a success wrapper rejects this URL and returns false.
            if (info is not ImanageSuccess<IImanageDocumentInfo> ok)
            {
                return false;
            }

            string tenantHint = ImanageTenantHints.ForResourceUrl(_endpointProvider, dropped);

            // The file name comes from the service's name and extension, e.g. "Memo" and "docx"
            // give "Memo.docx". Library, document and version numbers come from the parsed
            // segment.
            file = new ImanageFileDescriptor(
                FileName.Parse($"{ok.Result.Name}.{ok.Result.Extension}"),
                libraryDisplayName,
                docNum,
                verNum,
                null,
                tenantHint);

            return true;
        }
    }
}
