namespace Lornetec.PDF.Compare.Summaries;

/// <summary>
///     All data necessary for both comparison and generation summary is needed at the same time.
///     Type introduced to avoid repeated API calls.
/// </summary>
[Serializable]
public class ExtractionSummaries
{
    /// <summary>
    ///     Text information about the left/original document
    /// </summary>
    /// <value>left text info</value>
    public TextInformation TextInfoLeft { get; }

    /// <summary>
    ///     Text information about the right/revised document
    /// </summary>
    /// <value>right/revised text info</value>
    public TextInformation TextInfoRight { get; }

    /// <summary>
    ///     Summary of the left/original document
    /// </summary>
    /// <value>left/original summary</value>
    public DocumentSummary DocumentSummaryLeft { get; }

    /// <summary>
    ///     Summary of the right/revised document
    /// </summary>
    /// <value>right/revised summary</value>
    public DocumentSummary DocumentSummaryRight { get; }

    /// <summary>
    ///     Generate new summaries of text extraction
    /// </summary>
    /// <param name="textInfoLeft">left text information</param>
    /// <param name="textInfoRight">right text information</param>
    /// <param name="documentSummaryLeft">left summary</param>
    /// <param name="documentSummaryRight">right summary</param>
    public ExtractionSummaries(TextInformation textInfoLeft, TextInformation textInfoRight,
        DocumentSummary documentSummaryLeft, DocumentSummary documentSummaryRight)
    {
        // All four values are stored together, so both documents' text information and summaries
        // are available from one extraction. They are not checked for null.
        TextInfoLeft = textInfoLeft;
        TextInfoRight = textInfoRight;
        DocumentSummaryLeft = documentSummaryLeft;
        DocumentSummaryRight = documentSummaryRight;
    }
}
