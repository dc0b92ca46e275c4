using Ideal = Lornetec.ComparisonData.Converters.Ideal;
using Lornetec.Docx.ChangeList.Provenance;
using Lornetec.Docx.Common;
using Lornetec.Docx.Compare.Config;
using Lornetec.Utilities.NetStandard.Files;
using System.Collections.Generic;
using System.Threading;

namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>
/// Orchestrates the redline side-by-side pipeline: projects the revision document onto both sources,
/// resolves per-revision geometry for each side, and builds the side-by-side change list.
/// </summary>
public sealed class RedlineSideBySideViewBuilder
{
    /// <summary>
    /// A single extractor is built per builder and reused for every side and every Build call that
    /// has no supplied PDF.
    /// </summary>
    private readonly DocxRevisionGeometryExtractor _geometryExtractor;

    public RedlineSideBySideViewBuilder(IDocxToPdfConverter converter, ITempFileFactory tempFileFactory)
    {
        _geometryExtractor = new DocxRevisionGeometryExtractor(converter, tempFileFactory);
    }

    /// <summary>
    /// Builds the view for one comparison. When <see cref="RedlineViewSide.PdfPath"/> is set, the
    /// side's geometry is extracted from that PDF; otherwise it is extracted through the converter
    /// using <see cref="RedlineViewSide.RenderedPdfPath"/>.
    /// </summary>
    public RedlineSideBySideView Build(
        FilePath revisionPath,
        RedlineViewSide left,
        RedlineViewSide right,
        CommentOptions commentOptions,
        bool showComments,
        Ideal.ComparisonData changeList,
        IReadOnlyDictionary<string, IReadOnlyList<TokenSource>> provenance,
        CancellationToken cancellationToken = default)
    {
        // Cancellation is checked between stages (projection, left geometry, right geometry,
        // change list), so it stops before the next costly step begins.
        cancellationToken.ThrowIfCancellationRequested();

        var projection = RedlineSideBySideProjector.Project(
            revisionPath,
            left.SourcePath,
            right.SourcePath,
            commentOptions);

        cancellationToken.ThrowIfCancellationRequested();

        // The left side is fully resolved before the right, one after the other, each with its own
        // projection and normalized source path.
        var leftGeometry = ResolveSideGeometry(projection.Left, projection.LeftSourcePath, left,
            showComments, cancellationToken);

        cancellationToken.ThrowIfCancellationRequested();

        var rightGeometry = ResolveSideGeometry(projection.Right, projection.RightSourcePath, right,
            showComments, cancellationToken);

        cancellationToken.ThrowIfCancellationRequested();

        var view = ChangeListProjector.Build(
            projection,
            leftGeometry,
            rightGeometry,
            changeList,
            provenance);

        // The returned paths are the geometry's clean PDFs, not the caller's input paths.
        return new RedlineSideBySideView(view, leftGeometry.CleanPdfPath, rightGeometry.CleanPdfPath);
    }

    private SideGeometry ResolveSideGeometry(
        SideProjection projection,
        string normalizedSourcePath,
        RedlineViewSide side,
        bool showComments,
        CancellationToken cancellationToken)
    {
        // A supplied PdfPath takes priority. RenderedPdfPath is read only when PdfPath is null,
        // and the null-forgiving operator means a null there is not caught here.
        if (side.PdfPath is not null)
        {
            // This path ignores showComments and the cancellation token.
            return PdfRevisionGeometryExtractor.Extract(projection, normalizedSourcePath, side.PdfPath!);
        }

        return _geometryExtractor.Extract(
            projection,
            normalizedSourcePath,
            side.RenderedPdfPath!,
            showComments,
            cancellationToken);
    }
}
