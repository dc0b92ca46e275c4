/*
 * Builds the data for a side-by-side redline view. It converts the change list JSON into the
 * comparison data model and loads token provenance when a path is given. It then passes both,
 * along with the left and right source, PDF and rendered PDF paths, to the view builder. The built
 * view's comparison data and scroll map are written to two temp JSON files. The response carries
 * those paths plus the left and right PDF paths from the builder's result.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.Docx.ChangeList.Json;
using Lornetec.Docx.ChangeList.Provenance;
using Lornetec.Docx.RedlineSideBySide;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard.Files;
using System.Collections.Generic;
using System.Threading;

namespace Lornetec.CompareRunner.PDFCompare
{
    /// <summary>
    /// Handles the Redline Side By Side generation for a given document pair.
    /// </summary>
    public class RedlineSideBySideRequestHandler
    {
        private readonly RedlineSideBySideViewBuilder _viewBuilder;
        private readonly ITempFileFactory _tempFileFactory;

        public RedlineSideBySideRequestHandler(RedlineSideBySideViewBuilder viewBuilder,
                                               ITempFileFactory tempFileFactory) {
            _viewBuilder = viewBuilder;
            _tempFileFactory = tempFileFactory;
        }

        public RedlineSideBySideResponse Handle(RedlineSideBySideRequest req, CancellationToken? cancellationToken = null) {
            // A missing token becomes CancellationToken.None, so .Value is safe below, including
            // when it is passed to Build.
            cancellationToken ??= CancellationToken.None;
            cancellationToken.Value.ThrowIfCancellationRequested();

            // The change list file is read as RawDocxData JSON and converted with a new
            // OperationIdSession on each Handle call.
            var document = Lornetec.ComparisonData.Converters.Docx.DocxDataConverter.Convert(
                Lornetec.ComparisonData.Converters.RawInputJson.Deserialize<
                    Lornetec.ComparisonData.Converters.Docx.RawDocxData>(
                    File.ReadAllText(req.ChangeListPath.ToString())),
                new Lornetec.ComparisonData.Converters.Ideal.OperationIdSession());
            // A null provenance path means no provenance, and the builder gets an empty dictionary
            // rather than null.
            IReadOnlyDictionary<string, IReadOnlyList<TokenSource>> tokenProvenance =
                req.TokenProvenancePath is null
                    ? new Dictionary<string, IReadOnlyList<TokenSource>>()
                    : TokenProvenanceJson.Deserialize(File.ReadAllText(req.TokenProvenancePath.ToString()));

            // The response takes the left and right PDF paths from this result, not from the
            // request.
            var view = _viewBuilder.Build(req.RevisionFilePath,
                                          new RedlineViewSide(req.LeftSourcePath,
                                                              req.LeftPdfFilePath,
                                                              req.LeftRenderedPdfFilePath),
                                          new RedlineViewSide(req.RightSourcePath,
                                                              req.RightPdfFilePath,
                                                              req.RightRenderedPdfFilePath),
                                          commentOptions: req.CommentOptions,
                                          showComments: req.ShowComments,
                                          changeList: document,
                                          provenance: tokenProvenance,
                                          cancellationToken.Value);

            // Both output files use fixed names from the temp file factory.
            var dataPath = _tempFileFactory.FromFileName("redline-sbs-data.json").FilePath;
            var scrollMapPath = _tempFileFactory.FromFileName("redline-sbs-scrollmap.json").FilePath;

            // The comparison data uses its own ComparisonDataJson serializer, while the scroll map
            // uses the general ToJson extension.
            File.WriteAllText(dataPath, Lornetec.ComparisonData.Converters.Ideal.ComparisonDataJson.Serialize(view.View.Data));
            File.WriteAllText(scrollMapPath, view.View.ScrollMap.ToJson());

            return new RedlineSideBySideResponse(req) {
                LeftPdfPath = view.LeftPdfPath,
                RightPdfPath = view.RightPdfPath,
                ComparisonDataPath = dataPath,
                ScrollMapPath = scrollMapPath
            };
        }
    }
}
