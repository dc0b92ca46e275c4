/*
 * Runs a text-only comparison of two docx files. Each input first passes through the text-only
 * transformer, and the two results then go to the general docx comparer. The caller's config, or a
 * default one when it is null, has most non-body-text comparisons switched off, hidden text
 * compared, whitespace changes ignored and the latest compatibility mode forced. Only the path of
 * the revision document is returned.
 */
using Lornetec.Aspose.Words;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.TextOnly.Transform;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.Docx.Compare.TextOnly;

public class TextOnlyDocxComparer
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(TextOnlyDocxComparer));
    private readonly TextOnlyTransformer _transformer;
    private readonly DocxComparer _docxComparer;

    public TextOnlyDocxComparer(WordsActivator activator, ITempFileFactory tempFileFactory, DocxComparer docxComparer)
    {
        _docxComparer = docxComparer;
        _transformer = new TextOnlyTransformer(activator, tempFileFactory);
    }

    public FilePath Compare(
        FilePath leftPath,
        FilePath rightPath,
        DocxCompareConfig? docxCompareConfigOverwrite,
        CancellationToken? cancellationToken)
    {
        Log.Debug($"Starting Text-Only Compare for {leftPath} and {rightPath}");
        Log.Debug($"Preprocessing {leftPath}");
        // The left file is transformed before the right one, and the same optional cancellation
        // token goes to both transforms and to the compare.
        var transformedLeft = _transformer.Transform(leftPath, cancellationToken);
        Log.Debug($"Preprocessing {rightPath}");
        var transformedRight = _transformer.Transform(rightPath, cancellationToken);
        // The with expression builds a new config, so the caller's object is not changed; every
        // setting listed here overrides the caller's value, while all other settings keep what was
        // passed in.
        var compareConfig = (docxCompareConfigOverwrite ?? new DocxCompareConfig()) with
        {
            DocxCompareCompatibilityMode = DocxCompareCompatibilityMode.Latest,
            CompareHiddenText = true,
            CompareBulletsAndNumbering = false,
            CompareHeaders = false,
            CompareFooters = false,
            CompareFootnoteNumbering = false,
            CompareFootnotesAndEndnotes = false,
            CompareImages = false,
            CompareTextBoxes = false,
            CompareTables = false,
            CompareWatermarks = false,
            CompareTablesOfContents = false,
            CompareCoverPage = false,
            IgnoreWhitespaceChanges = true,
        };
        return _docxComparer.Compare(transformedLeft, transformedRight, compareConfig, cancellationToken).RevisionDocxFilePath;
    }
}
