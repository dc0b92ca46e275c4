/*
 * Builds comparison data and ChangeList output from a DocxModel. BuildComparisonData creates one
 * ChangeListState, shades numberings, tokenizes every part, and gets a layout: either rendered
 * through the lazily created LayoutExtractor or a single synthetic page. It then transforms
 * tokens, serializes comments, merges operations across parts and adjusts page-dependent fields.
 * ChangeListState is shared mutable state for the whole run: the token id manager, shader,
 * colourised document, provenance and numbering sections. Shading has to come before tokenization,
 * and tokenization has to come before layout extraction, because extraction clears revisions on
 * the colourised document.
 */
using System.Drawing;
using Lornetec.Docx.ChangeList.Json.DTO;
using Lornetec.Docx.ChangeList.Layout;
using Lornetec.Docx.ChangeList.Models;
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.ChangeList.Serializers;
using Lornetec.Docx.ChangeList.Transforms;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Runners;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Docx.Redline;
using Lornetec.Docx.ChangeList.DeparturesTable.Extraction;
using Lornetec.Docx.ChangeList.Provenance;
using log4net;

namespace Lornetec.Docx.ChangeList;

public sealed class DocxComparisonDataBuilder
{
    private static readonly ILog log = LogManager.GetLogger(typeof(DocxComparisonDataBuilder));

    /// <summary>
    /// Only ExtractRenderedLayout reads Value, so the extractor is created only when a Rendered
    /// layout is requested.
    /// </summary>
    private readonly Lazy<LayoutExtractor> layoutExtractor;

    public DocxComparisonDataBuilder(Lazy<LayoutExtractor> layoutExtractor)
    {
        this.layoutExtractor = layoutExtractor;
    }

    /// <summary>
    /// Same work as BuildWithProvenance; the provenance is discarded.
    /// </summary>
    public (ChangeListData ChangeListData, ClausesData? ClausesData) Build(
        DocxModel document,
        RedlineSettings redlineSettings,
        CancellationToken? cancellationToken = null,
        bool generateClausesData = true,
        ChangeListLayout layout = ChangeListLayout.Rendered)
    {
        ChangeListBuild build = BuildWithProvenance(
            document, redlineSettings, cancellationToken, generateClausesData, layout);
        return (build.ChangeListData, build.ClausesData);
    }

    /// <summary>
    /// Builds the ChangeList data and related artifacts along with per-operation
    /// provenance.
    /// </summary>
    public ChangeListBuild BuildWithProvenance(
        DocxModel document,
        RedlineSettings redlineSettings,
        CancellationToken? cancellationToken = null,
        bool generateClausesData = true,
        ChangeListLayout layout = ChangeListLayout.Rendered)
    {
        ComparisonData comparisonData = BuildComparisonData(
            document, redlineSettings, cancellationToken, layout);

        ChangeListData changeListData = ChangeListDataBuilder.Build(comparisonData);

        ClausesData? clausesData = null;
        // ClausesData is null when it is not requested or when building it throws; the failure is
        // logged and the change list is still returned.
        if (generateClausesData)
        {
            try
            {
                clausesData = ClausesBuilder.Build(comparisonData);
            }
            catch (Exception ex)
            {
                log.Error("Error building ClausesData", ex);
            }
        }

        // Provenance is read from the same ComparisonData as the change list, so its keys are
        // built from the same operations.
        IReadOnlyDictionary<string, IReadOnlyList<TokenSource>> provenance =
            ChangeListDataBuilder.BuildProvenance(comparisonData);
        return new ChangeListBuild(changeListData, clausesData, provenance);
    }

    internal ComparisonData BuildComparisonData(
        DocxModel document,
        RedlineSettings redlineSettings,
        CancellationToken? cancellationToken = null,
        ChangeListLayout layout = ChangeListLayout.Rendered)
    {
        log.Info($"Building Comparison Data");

        // A null token means there are no cancellation checkpoints; otherwise cancellation is
        // checked between the main stages.
        cancellationToken?.ThrowIfCancellationRequested();

        ChangeListState changeListState = new(document);

        // The id is drawn before any part is tokenized, so numbering shading gets an id of its
        // own, which TokenTransformer later receives.
        TokenId numberingShadingTokenId = changeListState.TokenIdManager.GetNextTokenId();
        changeListState.Shader.ShadeNumberings(changeListState.ColourisedDocument, numberingShadingTokenId);

        TokensByPart tokensByPart = BuildTokensByPart(changeListState);

        DrawnParts drawnParts = DrawnParts.Of(tokensByPart, changeListState.ColourisedDocument.MainDocumentPart.Settings!.EvenAndOddHeaders);

        cancellationToken?.ThrowIfCancellationRequested();

        // With a Rendered layout, pages come from rendering the document; any other layout puts
        // the ids from GetDrawnTokenIds on a single page.
        DocxLayout layoutModel = layout == ChangeListLayout.Rendered
            ? ExtractRenderedLayout(changeListState, tokensByPart, redlineSettings, cancellationToken)
            : DocxLayout.OnePage(GetDrawnTokenIds(tokensByPart, drawnParts, changeListState));

        cancellationToken?.ThrowIfCancellationRequested();

        TokenTransformer tokenTransformer = new(layoutModel, numberingShadingTokenId, changeListState);

        TokensByPart numberedTokensByPartAfterTransform = tokenTransformer.Run(tokensByPart);

        CommentSerializationResult bodySerializationResult =
            CommentsSerializer.SerializeCommentsPart(document, numberedTokensByPartAfterTransform.MainDocTokens, changeListState);
        List<OperationWithPart> oldAndNewOperations =
            MergePartsTransform.Merge(
                    OperationTransformer.Run(numberedTokensByPartAfterTransform),
                    bodySerializationResult.CommentAnchorTokens,
                    drawnParts,
                    changeListState)
                .ToList();
        // The one-page layout has no real pagination, so the field transform gets null in that
        // case.
        oldAndNewOperations = PageDependentFieldTransform.Run(oldAndNewOperations,
                layout == ChangeListLayout.Rendered ? layoutModel : null)
            .ToList();

        return new ComparisonData
        {
            TokensByPart = numberedTokensByPartAfterTransform,
            Operations = oldAndNewOperations,
            Comments = bodySerializationResult.Comments,
            InlineMarkupScheme = redlineSettings,
            ParagraphNumberings = changeListState.NumberingSectionsState.NumberingSections,
            Provenance = changeListState.Provenance
        };
    }

    private DocxLayout ExtractRenderedLayout(
        ChangeListState changeListState,
        TokensByPart tokensByPart,
        RedlineSettings redlineSettings,
        CancellationToken? cancellationToken)
    {
        // Only run content in the main document contributes colours; header, footer and note
        // tokens are not passed to the extractor.
        IEnumerable<Color> shadedTokenColours = GetAllTokenIds(tokensByPart).Select(t => t.ToColour());

        // This mutates ColourisedDocument, so it must follow BuildTokensByPart, which has already
        // read the document.
        RedlineGenerator.SetRevisionsToNull(changeListState.ColourisedDocument);

        DocxLayout layoutModel = layoutExtractor.Value.ExtractLayout(
            changeListState.ColourisedDocument,
            changeListState.TokenIdManager.IsValidColour,
            shadedTokenColours,
            redlineSettings.ShowHiddenText,
            cancellationToken);

        return layoutModel;
    }

    /// <summary>
    /// Collects the ids of every token in parts not contained in drawnParts, plus the paragraph id
    /// of each numbering token, and returns the shaded ids outside that set. Example: with shaded
    /// ids {1,2,3} and token 2 in such a part, the result is 1 and 3.
    /// </summary>
    private static IEnumerable<TokenId> GetDrawnTokenIds(TokensByPart tokensByPart, DrawnParts drawnParts, ChangeListState changeListState)
    {
        HashSet<TokenId> allTokensIds = tokensByPart.Parts()
            .Where(p => !drawnParts.Contains(p.Annotation))
            .SelectMany(p => p.Tokens.Descendants())
            .SelectMany(t => t is NumberingToken numberingToken
                ? new[] { t.Id, numberingToken.ParagraphTokenId }
                : new[] { t.Id })
            .ToHashSet();

        return changeListState.Shader.ShadedTokenIds.Where(id => !allTokensIds.Contains(id));
    }

    /// <summary>
    /// Repeats the shading and tokenization steps of BuildComparisonData on a fresh state, with no
    /// layout or transforms; the result covers headers, footers and notes as well as the body.
    /// </summary>
    internal static TokensByPart BuildMainBodyTokens(DocxModel document)
    {
        ChangeListState changeListState = new(document);
        TokenId numberingShadingTokenId = changeListState.TokenIdManager.GetNextTokenId();
        changeListState.Shader.ShadeNumberings(changeListState.ColourisedDocument, numberingShadingTokenId);
        return BuildTokensByPart(changeListState);
    }

    private static IEnumerable<TokenId> GetAllTokenIds(TokensByPart tokensByPart)
    {
        return tokensByPart.MainDocTokens.Descendants()
            .Where(d => d is RunContentToken)
            .Select(t => t.Id);
    }

    /// <summary>
    /// Ids are allocated in this order: body, headers, footers, footnotes, endnotes. ToDictionary
    /// throws if a part id repeats.
    /// </summary>
    private static TokensByPart BuildTokensByPart(ChangeListState changeListState)
    {
        MainDocumentPart mainDocumentPart = changeListState.ColourisedDocument.MainDocumentPart;

        return new TokensByPart
        {
            MainDocTokens = BuildRootToken(mainDocumentPart.Root.Body, changeListState),
            HeaderTokens = mainDocumentPart.Headers.PartsWithIds.ToDictionary(hdr => hdr.Item1, hdr => BuildRootToken(hdr.Item2.Root, changeListState)),
            FooterTokens = mainDocumentPart.Footers.PartsWithIds.ToDictionary(ftr => ftr.Item1, ftr => BuildRootToken(ftr.Item2.Root, changeListState)),
            FootnoteTokens = mainDocumentPart.Footnotes.ToDictionary(f => f.Id, f => BuildRootToken(f, changeListState)),
            EndnoteTokens = mainDocumentPart.Endnotes.ToDictionary(e => e.Id, e => BuildRootToken(e, changeListState))
        };
    }

    /// <summary>
    /// The root id is taken before the children are tokenized, so it precedes their ids and is
    /// passed as their section id.
    /// </summary>
    private static RootToken BuildRootToken(DocxContentContainer document, ChangeListState changeListState)
    {
        TokenId sectTokenId = changeListState.TokenIdManager.GetNextTokenId();

        ImmutableList<Token> tokens = RevisionTokenizer.SerializeChildren(document, sectTokenId, changeListState)
            .AsImmutableList();

        return new RootToken(sectTokenId, tokens);
    }
}
