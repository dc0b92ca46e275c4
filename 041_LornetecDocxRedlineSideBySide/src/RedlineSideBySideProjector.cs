/*
 * Compares two Word documents and turns the resulting revision into a side-by-side projection.
 * CompareAndProject calls CompareFromStampedSources, which first writes stamped copies of both
 * inputs to temp files and then compares those copies with provenance stamping on. Project then
 * reads the revision together with the stamped copies. When the stamped copies trigger PDF
 * compatibility detection, the comparison falls back to the unstamped inputs and returns no source
 * paths, which CompareAndProject rejects.
 */
using Lornetec.Docx.Compare;
using Lornetec.Docx.Compare.Config;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Docx.RedlineSideBySide;

public sealed class RedlineSideBySideProjector
{
    public RedlineSideBySideProjector(DocxComparer docxComparer, ITempFileFactory tempFileFactory)
    {
        this.docxComparer = docxComparer;
        this.tempFileFactory = tempFileFactory;
    }

    internal RedlineSideBySideProjection CompareAndProject(
        string leftPath,
        string rightPath,
        DocxCompareConfig config,
        CancellationToken cancellationToken = default)
    {
        // Null source paths here come only from the PDF-compatibility fallback in
        // CompareFromStampedSources, since the two unsupported modes already throw there.
        var sources = CompareFromStampedSources((FilePath)leftPath, (FilePath)rightPath, config, cancellationToken);
        if (sources.LeftSourcePath is null || sources.RightSourcePath is null)
        {
            throw new NotSupportedException(
                "Redline side-by-side does not support documents compared as PDF conversions (FromPdf)");
        }

        cancellationToken.ThrowIfCancellationRequested();

        // The stamped copies, not the caller's originals, are passed as sources so the projection
        // reads the same files the revision was built from.
        return Project(
            (string)sources.RevisionPath,
            (string)sources.LeftSourcePath,
            (string)sources.RightSourcePath,
            config.CommentOptions);
    }

    public RedlineViewSources CompareFromStampedSources(
        FilePath leftPath,
        FilePath rightPath,
        DocxCompareConfig config,
        CancellationToken cancellationToken = default)
    {
        // These two modes are refused before any temp files are written.
        if (config.DocxCompareCompatibilityMode is DocxCompareCompatibilityMode.FromPdf
            or DocxCompareCompatibilityMode.PreserveFormatting)
        {
            throw new NotSupportedException(
                $"Redline side-by-side does not support {config.DocxCompareCompatibilityMode} comparisons");
        }

        var (stampedLeft, stampedRight) = StampAndMaterialise(
            (string)leftPath, (string)rightPath, config, cancellationToken);

        // On detection the unstamped originals are compared with the caller's config unchanged and
        // both source paths are null, so callers can tell that no side-by-side sources exist.
        if (DocxComparer.DetectsPdfCompatibility((FilePath)stampedLeft, (FilePath)stampedRight, config))
        {
            return new RedlineViewSources(
                docxComparer.Compare(
                    leftPath,
                    rightPath,
                    config,
                    cancellationToken).RevisionDocxFilePath,
                null,
                null);
        }

        // Provenance stamping is forced on whatever the caller set, and the caller's config record
        // is left untouched because with makes a copy.
        var result = docxComparer.Compare(
            (FilePath)stampedLeft,
            (FilePath)stampedRight,
            config with { StampProvenance = true },
            cancellationToken);

        return new RedlineViewSources(
            result.RevisionDocxFilePath,
            (FilePath)stampedLeft,
            (FilePath)stampedRight);
    }

    private (string stampedLeft, string stampedRight) StampAndMaterialise(
        string leftPath,
        string rightPath,
        DocxCompareConfig config,
        CancellationToken cancellationToken)
    {
        var stampedLeft = (string)tempFileFactory.FromFileName("left-source.docx").FilePath;
        var stampedRight = (string)tempFileFactory.FromFileName("right-source.docx").FilePath;

        // At most one side gets hard-coded numbering: in LayoutAgnosticFromPdf mode, the left when
        // the structure side is Left, otherwise the right; in any other mode neither.
        bool layoutAgnosticMode = config.DocxCompareCompatibilityMode == DocxCompareCompatibilityMode.LayoutAgnosticFromPdf;
        bool useLayoutAwareLeft = layoutAgnosticMode && config.LayoutAgnosticStructureSide == Lornetec.Utilities.NetStandard.Side.Left;

        StampedSource.Build(leftPath, stampedLeft,
            hardCodeNumbering: useLayoutAwareLeft,
            preserveAcceptedComments: config.PreserveAcceptedComments);
        StampedSource.Build(rightPath, stampedRight,
            hardCodeNumbering: layoutAgnosticMode && !useLayoutAwareLeft,
            preserveAcceptedComments: config.PreserveAcceptedComments);
        cancellationToken.ThrowIfCancellationRequested();

        return (stampedLeft, stampedRight);
    }

    internal static RedlineSideBySideProjection Project(
        string revisionPath,
        string leftSource,
        string rightSource,
        Lornetec.Docx.Compare.Config.CommentOptions commentOptions)
    {
        // Comment anchors come from a separate pass over the same three files and replace each
        // side's anchors in copies made by with.
        var revision = RevisionProjector.Project(revisionPath, leftSource, rightSource);
        var comments = SbsComments.Project(revisionPath, leftSource, rightSource, commentOptions);
        return new RedlineSideBySideProjection(
            leftSource,
            rightSource,
            revisionPath,
            revision.Left with { CommentAnchors = comments.LeftAnchors },
            revision.Right with { CommentAnchors = comments.RightAnchors },
            revision.Groups)
        {
            Comments = comments,
            RevisionParagraphs = revision.RevisionParagraphs,
            LeadingRunParagraphs = revision.LeadingRunParagraphs
        };
    }

    private DocxComparer docxComparer;
    private ITempFileFactory tempFileFactory;
}
