/*
 * Builds a one-page comparison summary document from an embedded template. BuildSummaryPage loads
 * a private copy of the template and replaces each text node whose entire text equals a known
 * placeholder key with a value computed from the summary or a localized label. It then rewrites
 * the four redline character styles from the redline settings. Each call returns a new document,
 * and a failure while restyling is logged rather than thrown, so the template's styles stay in
 * place.
 */
using System.Globalization;
using Lornetec.Culture;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Processor.SummaryStatistics;

public static class ComparisonSummaryStatisticsPageGenerator
{
    /// <summary>
    /// Logger named after this class, used to report failures while updating styles.
    /// </summary>
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(
        System.Reflection.MethodInfo.GetCurrentMethod()!.DeclaringType!
    );

    /// <summary>
    /// Style ids the template must define; UpdateStyleDefinitions looks each one up by exact id and
    /// restyles its run properties.
    /// </summary>
    internal const string InsertionStyle = "InsertionStyle";
    internal const string DeletionStyle = "DeletionStyle";
    internal const string MoveToStyle = "MoveToStyle";
    internal const string MoveFromStyle = "MoveFromStyle";

    private static readonly System.Reflection.Assembly Assembly =
        typeof(ComparisonSummaryStatisticsPageGenerator).Assembly;

    public static DocxDocument BuildSummaryPage(
        DocxComparisonSummary summary,
        RedlineSettings redlineSettings
    )
    {
        var docxDocument = GetSummaryPageTemplate();

        // Placeholders are replaced in the main body, while the styles step works on the separate
        // styles part.
        UpdatePlaceHolders(docxDocument, summary);
        UpdateStyleDefinitions(docxDocument, redlineSettings);

        return docxDocument;
    }

    private static void UpdateStyleDefinitions(DocxDocument document, RedlineSettings redlineSettings)
    {
        try
        {
            // Edits go to a clone of the styles root, which then replaces the style part as a
            // whole; if any step throws first, the clone is discarded and the existing styles
            // remain.
            var styleRoot = document.MainDocxPart.StylesPart.XRoot.Clone();
            // Maps each styleId to that style's w:rPr element; styles without an id are skipped,
            // and a repeated id makes ToDictionary throw, which the catch below logs.
            var docxStyles = styleRoot
                .Descendants(XNames.W.style)
                .Where(e => e.Attribute(XNames.W.styleId)?.Value != null)
                .ToDictionary(
                    e => e.Attribute(XNames.W.styleId)!.Value,
                    e => e.Element(XNames.W.rPr)!
                );

            // Indexing throws KeyNotFoundException if the template lacks one of the four styles,
            // so none of the later styles are applied and the clone is not saved.
            RedlineRunFormatter.FormatRunProperties(docxStyles[InsertionStyle], redlineSettings.TextInsertion);
            RedlineRunFormatter.FormatRunProperties(docxStyles[DeletionStyle], redlineSettings.TextDeletion);
            RedlineRunFormatter.FormatRunProperties(docxStyles[MoveToStyle],   redlineSettings.TextMoveTo);
            RedlineRunFormatter.FormatRunProperties(docxStyles[MoveFromStyle], redlineSettings.TextMoveFrom);

            document.MainDocxPart.AddOrReplaceStylePart(styleRoot);
        }
        catch (Exception ex)
        {
            // The page is still returned, without the redline formatting applied to its styles.
            log.Error("Unable to apply the styles.", ex);
        }
    }

    private static DocxDocument GetSummaryPageTemplate()
    {
        // The resource name must match the embedded template exactly, and its bytes are read fully
        // into memory before the document is opened.
        using (var stream = Assembly.GetManifestResourceStream(
            "Lornetec.Docx.Processor.Resources.summary_page_template.docx"
        ))
        using (var templateDoc = DocxDocument.Open(stream.AssertNotNull().ReadFully()))
        {
            // We clone here so that we dispose the stream and templateDoc.
            // If we try to write from templateDoc we will get a nasty
            // "The process cannot access the file" Exception
            return (DocxDocument)templateDoc.Clone(true);
        }
    }

    /// <summary>
    /// Maps each placeholder text to a function of the summary; label entries ignore the summary
    /// and return localized strings from Export, and the date entry uses the current time.
    /// </summary>
    private static Dictionary<string, Func<DocxComparisonSummary, string>> GetPlaceHolderDictionary()
    {
        return new Dictionary<string, Func<DocxComparisonSummary, string>>
        {
            ["original_file"]       =                                        s   => s.OriginalFileName.ToString(),
            ["modified_file"]       =                                        s   => s.ModifiedFileName.ToString(),
            ["date_of_comparison"]  =                                        a   => DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss tt", DateTimeFormatInfo.CurrentInfo),
            ["words_deleted"]       =                                        s   => s.WordChanges.Deleted.ToString(CultureInfo.InvariantCulture),
            ["words_inserted"]      =                                        s   => s.WordChanges.Inserted.ToString(CultureInfo.InvariantCulture),
            ["tables_deleted"]      =                                        s   => s.TableChanges.Deleted.ToString(CultureInfo.InvariantCulture),
            ["tables_inserted"]     =                                        s   => s.TableChanges.Inserted.ToString(CultureInfo.InvariantCulture),
            ["tables_modified"]     =                                        s   => s.TableChanges.Modified.ToString(CultureInfo.InvariantCulture),
            ["images_deleted"]      =                                        s   => s.ImageChanges.Deleted.ToString(CultureInfo.InvariantCulture),
            ["images_inserted"]     =                                        s   => s.ImageChanges.Inserted.ToString(CultureInfo.InvariantCulture),
            // labels
            ["summary_title"]       =                                        a   => Export.ComparisonSummary_Summary_Title,
            ["original_file_label"] =                                        a   => Export.ComparisonSummary_OriginalFile_Label,
            ["modified_file_label"] =                                        a   => Export.ComparisonSummary_ModifiedFile_Label,
            ["date_of_comparison_label"] =                                   a   => Export.ComparisonSummary_DateOfComparison_Label,
            ["words_deleted_label"] =                                        a   => Export.ComparisonSummary_WordsDeleted_Label,
            ["words_inserted_label"] =                                       a   => Export.ComparisonSummary_WordsInserted_Label,
            ["tables_deleted_label"] =                                       a   => Export.ComparisonSummary_TablesDeleted_Label,
            ["tables_inserted_label"] =                                      a   => Export.ComparisonSummary_TablesInserted_Label,
            ["tables_modified_label"] =                                      a   => Export.ComparisonSummary_TablesModified_Label,
            ["images_deleted_label"] =                                       a   => Export.ComparisonSummary_ImagesDeleted_Label,
            ["images_inserted_label"] =                                      a   => Export.ComparisonSummary_ImagesInserted_Label,
            ["markup_scheme_title"] =                                        a   => Export.ComparisonSummary_MarkupScheme_Title,
            ["markup_insertsions"] =                                         a   => Export.ComparisonSummary_Markup_Insertions,
            ["markup_deletions"] =                                           a   => Export.ComparisonSummary_Markup_Deletions,
            ["markup_moves_from"] =                                          a   => Export.ComparisonSummary_Markup_MovesFrom,
            ["markup_moves_to"] =                                            a   => Export.ComparisonSummary_Markup_MovesTo
        };
    }

    private static void UpdatePlaceHolders(
        DocxDocument summaryPage,
        DocxComparisonSummary summary
    )
    {
        var placeHolders = GetPlaceHolderDictionary();

        // All w:t text nodes are copied into an array first, so the loop assigns values over a
        // fixed list rather than the live descendant sequence.
        var xTexts = summaryPage
            .MainDocxPart.XRoot.Descendants(XNames.W.t)
            .ToArray();

        foreach (var xText in xTexts)
        {
            // Only a node whose entire text equals a key is replaced; a placeholder split across
            // runs, or sharing a node with other text, stays as it is.
            if (placeHolders.TryGetValue(xText.Value!, out var value))
            {
                xText.Value = value(summary).ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
