/*
 * Opens the redlined DOCX named by the request and builds its change list, clause data and token
 * provenance in one pass. It writes each of these to a JSON temp file and returns the file paths
 * along with the sorted indices of the pages the changes touch. The clause and provenance files
 * are written only when there is data for them; otherwise their paths stay null in the response.
 * The page list comes from OrderedChangedPages, which reads the same operations and tokens that
 * were serialized, so the file and the page list describe one build.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.Docx.ChangeList;
using Lornetec.Docx.ChangeList.Json;
using Lornetec.Docx.ChangeList.Json.DTO;
using Lornetec.Docx.ChangeList.Models;
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.ChangeList.Provenance;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Model;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using System.Threading;

namespace Lornetec.CompareRunner.PDFCompare
{
    /// <summary>
    /// Handles the change list generation for a redlined document
    /// </summary>
    public class RedlineChangeListRequestHandler {
        static readonly ILog Log = LogManager.GetLogger(typeof(RedlineChangeListRequestHandler));
        private readonly DocxComparisonDataBuilder _docxComparisonDataBuilder;
        readonly ITempFileFactory _tempFileFactory;

        public RedlineChangeListRequestHandler(
            DocxComparisonDataBuilder docxComparisonDataBuilder,
            ITempFileFactory tempFileFactory) {
            _docxComparisonDataBuilder = docxComparisonDataBuilder;
            _tempFileFactory = tempFileFactory;
        }

        public DocxRedlineChangeListResponse Handle(
            DocxRedlineChangeListRequest req,
            CancellationToken? cancellationToken = null) {
            // Checks for cancellation before any file is opened; the same token is also passed
            // into the builder for the longer work.
            cancellationToken?.ThrowIfCancellationRequested();

            // The document stays open until Handle returns, which covers the whole build; it is
            // disposed at that point.
            using var redlinedDoc = DocxModel.Open(req.RedlineBaseFilePath);

            // When the request carries no redline settings, RedlineSettings.Default is used.
            var (docXData, clausesData, tokenProvenance) =
                _docxComparisonDataBuilder.BuildWithProvenance(
                    redlinedDoc,
                    req.RedlineSettings ?? RedlineSettings.Default,
                    cancellationToken);

            string docXDataString = docXData.ToContractJson();
            var changeListPath = _tempFileFactory.FromFileName("changeList.json").FilePath;
            File.WriteAllText(changeListPath, docXDataString, IoTools.Utf8NoBomLenient);

            FilePath? clausesPath = null;
            if (clausesData is not null) {
                string clausesDataString = clausesData.ToContractJson();
                clausesPath = _tempFileFactory.FromFileName("clauses.json").FilePath;
                File.WriteAllText(clausesPath, clausesDataString, IoTools.Utf8NoBomLenient);
            }

            FilePath? provenancePath = null;
            // When provenance is empty, no file is written and TokenProvenancePath stays null.
            if (tokenProvenance.Count > 0) {
                provenancePath = _tempFileFactory.FromFileName("tokenProvenance.json").FilePath;
                File.WriteAllText(provenancePath, TokenProvenanceJson.Serialize(tokenProvenance));
            }

            // The pages are derived from the in-memory change list, not by reading back the JSON
            // file just written.
            IReadOnlyList<int> orderedChangedPages = OrderedChangedPages(
                docXData.Operations,
                docXData.DocumentTokens,
                req.IgnoreRunnersInChangedPagesOutput);

            return new DocxRedlineChangeListResponse(req) {
                ChangeListPath = changeListPath,
                ChangedPageIndices = orderedChangedPages,
                ClausesPath = clausesPath,
                TokenProvenancePath = provenancePath,
            };
        }

        /// <summary>
        /// Gets the ordered changed pages from the given items.
        /// </summary>
        internal static IReadOnlyList<int> OrderedChangedPages(
            IReadOnlyList<OperationWithPartDto> operations,
            IReadOnlyList<TokenWithRegionDto> documentTokens,
            bool ignoreRunners) {
            // Maps each token id to its regions. ToDictionary throws if two tokens share an id.
            // The lookup below throws if an operation names an id that is missing here, so every
            // operation's tokens must appear in documentTokens.
            var tokens = documentTokens.ToDictionary(
                t => t.Token.Id,
                t => t.Regions);

            // Header and footer operations are dropped only when ignoreRunners is set. MoveTo
            // operations are always skipped. Tokens with null regions add no pages. Example: if
            // the remaining tokens lie on pages 3, 1 and 3, the result is [1, 3].
            return operations
                .Where(op =>
                    !ignoreRunners ||
                    !op.Part.PartType.IsAnyOf(PartType.Header,
                        PartType.Footer)
                )
                .Where(op => op.Operation.Type != OperationType.MoveTo)
                .Select(op => op.Operation)
                .SelectMany(op => op.GetTokensIds())
                .SelectMany(tokenId => tokens[tokenId].EmptyIfNull())
                .Select(r => r.PageIndex)
                .Distinct()
                .Ordered().ToList();
        }
    }
}
