/*
 * Recognizes dragged iManage links and turns each into a file descriptor whose name comes from the
 * document service. TryCreate gets http/https URLs from the first clipboard source that yields
 * any: URL formats first, then HTML hrefs, then plain text. For each URL it takes the last path
 * segment, decodes it and matches it against the Library!Document.Version pattern. It then looks
 * the document up through the injected service. Links that fail any step are skipped, and the drop
 * is accepted only if at least one descriptor results.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Linq;
using Lornetec.Dms.InputFile;
using Lornetec.Dms;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Dms.NetFramework;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Imanage.Adapters;

/// <summary>
/// iManage drag-and-drop provider for link formats (http/https URLs ending in
/// "LibraryName!DocumentNumber.VersionNumber").
/// </summary>
public class NewImanageDragAndDropProvider : IDragAndDropProvider
{
        private readonly IImanageService _imanageService;

        /// <summary>
        /// Must match the whole decoded segment, and LibraryName may contain neither '!' nor '/'.
        /// So "Lib1!123.4" gives Lib1, 123 and 4, while "a/Lib1!123.4" fails.
        /// </summary>
        private static readonly Regex ShortVersionRegex = new Regex(
            @"^(?<LibraryName>[^!\/]+)!(?<DocumentNumber>\d+)\.(?<VersionNumber>\d+)$",
            RegexOptions.Compiled
        );

        public NewImanageDragAndDropProvider(IImanageService imanageService)
        {
            _imanageService = imanageService;
        }

        public bool TryCreate(System.Windows.IDataObject dataObject, out IList<IInputFile>? inputFiles) 
        {
            inputFiles = null;

            // Collect candidate raw clue strings from possibly-multiple URLs/text lines
            var rawCandidates = ExtractImanageCandidates(dataObject).ToList();
            // No http/https URL in any format means the drop is refused and inputFiles stays null.
            if (rawCandidates.Count == 0)
                return false;

            var results = new List<IInputFile>();

            foreach (var raw in rawCandidates)
            {
                // Candidates were already parsed as absolute URIs during extraction; parsing them
                // again gives access to Segments.
                if (!Uri.TryCreate(raw, UriKind.Absolute, out var uri))
                    continue;

                string segmentRaw = "";
                if (uri is not null && uri.Segments is { Length: > 0 })
                {
                    // Find the last non-"/" root segment
                    for (int i = uri.Segments.Length - 1; i >= 0; i--)
                    {
                        var s = uri.Segments[i];
                        if (s != "/")
                        {
                            segmentRaw = s;
                            break;
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(segmentRaw))
                {
                    // Trimming '/' handles a trailing slash such as "Lib1!12.3/", and unescaping
                    // lets a percent-encoded segment match the pattern.
                    var decoded = Uri.UnescapeDataString(segmentRaw.Trim('/'));

                    // A descriptor is added only when both the pattern match and the service
                    // lookup succeed.
                    if (TryCreateImanageFileDescriptor(decoded, out var fileDescriptor))
                    {
                        if (fileDescriptor is not null)
                            results.Add(fileDescriptor);
                    }
                }
            }

            // Returns false only when no link produced a descriptor; partial success still accepts
            // the drop.
            if (results.Count == 0)
                return false;

            inputFiles = results;
            return true;
        }

        /// <summary>
        /// Extract candidate raw clue strings from the DataObject.
        /// It prefers explicit URL formats, then HTML hrefs, then tokenized plain text.
        /// </summary>
        private static IEnumerable<string> ExtractImanageCandidates(System.Windows.IDataObject d)
        {
            // 1) Check well-known URL clipboard formats first (most specific)
            foreach (var fmt in new[] { "UniformResourceLocatorW", "UniformResourceLocator" })
            {
                // The wide-character format is tried before the ANSI one. The first format that
                // yields any URL wins, and later sources are ignored.
                if (d.GetDataPresent(fmt) && d.GetData(fmt) is string urlString && !string.IsNullOrWhiteSpace(urlString))
                {
                    var urlCandidates = ExtractUrlsFromString(urlString).ToList();
                    if (urlCandidates.Count > 0) return urlCandidates;
                }
            }

            // 2) Check HTML payload for href attributes
            if (d.GetDataPresent(DataFormats.Html) && d.GetData(DataFormats.Html) is string html && !string.IsNullOrWhiteSpace(html))
            {
                // HTML is consulted only when neither URL format gave a link, and only href values
                // are used, not link text.
                var htmlCandidates = ExtractFromHtmlHref(html).ToList();
                if (htmlCandidates.Count > 0) return htmlCandidates;
            }

            // 3) Tokenize plain text / unicode-text
            foreach (var fmt in new[] { DataFormats.UnicodeText, DataFormats.Text })
            {
                // Plain text comes last, with UnicodeText preferred over Text.
                if (d.GetDataPresent(fmt) && d.GetData(fmt) is string txt && !string.IsNullOrWhiteSpace(txt))
                {
                    var txtCandidates = ExtractUrlsFromString(txt).ToList();
                    if (txtCandidates.Count > 0) return txtCandidates;
                }
            }

            // An empty result makes TryCreate return false without calling the service.
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Tokenize a raw string and return tokens that are http/https URLs.
        /// </summary>
        private static IEnumerable<string> ExtractUrlsFromString(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) yield break;

            // Normalize newlines to spaces and split by whitespace/common separators
            var normalized = raw.Replace("\r", " ").Replace("\n", " ");
            // Commas and runs of whitespace separate tokens, so "u1, u2" and one URL per line both
            // yield two tokens.
            var tokens = Regex.Split(normalized, @"[,\s]+");

            foreach (var token in tokens)
            {
                if (string.IsNullOrWhiteSpace(token)) continue;
                var candidate = token.Trim();

                // Decode percent-encoding if present
                candidate = Uri.UnescapeDataString(candidate);

                // Trim typical trailing punctuation
                candidate = candidate.Trim().TrimEnd('.', ',', ';', ')', ']', '>', '"', '\'');

                // http/https absolute URIs only
                if (Uri.TryCreate(candidate, UriKind.Absolute, out var u) &&
                    (u.Scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) ||
                     u.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)))
                {
                    yield return u.ToString();
                }
            }
        }

        /// <summary>
        /// Extract href="..." values from HTML clipboard payloads.
        /// </summary>
        private static IEnumerable<string> ExtractFromHtmlHref(string html)
        {
            if (string.IsNullOrWhiteSpace(html)) yield break;
            // Matches quoted href values in either quote style, case-insensitively; a value ends
            // at the first quote character.
            var m = Regex.Matches(html, @"href\s*=\s*[""'](?<u>[^""']+)[""']", RegexOptions.IgnoreCase);
            foreach (Match match in m)
            {
                if (!match.Success) continue;
                var u = match.Groups["u"].Value;
                if (Uri.TryCreate(u, UriKind.Absolute, out var uri))
                {
                    // Relative and non-http hrefs are skipped.
                    if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                        yield return uri.ToString();
                }
            }
        }

        /// <summary>
        /// Try to parse an iManage target from a token string.
        /// Format: "LibraryName!DocumentNumber.VersionNumber" → fetch details.
        /// Returns false if the pattern is unmatched or the details cannot be fetched.
        /// </summary>
        private bool TryCreateImanageFileDescriptor(
            string value,
            out ImanageFileDescriptor? file
        ) 
        {
            file = null;

            var parsedName = ShortVersionRegex.Match(value);
            if (!parsedName.Success)
                return false;

            var libraryName = parsedName.Groups["LibraryName"].Value;
            // NumberStyles.None accepts only digits, and a number too large for int returns false
            // instead of throwing.
            if (!int.TryParse(parsedName.Groups["DocumentNumber"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var number))
                return false;
            if (!int.TryParse(parsedName.Groups["VersionNumber"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var version))
                return false;

            // Makes one service call per matched link, passing the library name and the full
            // "Lib!Doc.Ver" string. Any result other than ImanageSuccess becomes null and rejects
            // the link.
            var imanageDocumentInfo = _imanageService.GetDocumentInfo(libraryName, value) as ImanageSuccess<IImanageDocumentInfo>;
            if (imanageDocumentInfo is null) return false;

            // The file name comes from the service, not the URL: Name "Memo" and Extension "docx"
            // give "Memo.docx".
            file = new ImanageFileDescriptor(
                FileName.Parse($"{imanageDocumentInfo.Result.Name}.{imanageDocumentInfo.Result.Extension}"),
                libraryName,
                number,
                version,
                null
            );

            return true;
        }
}
