using System.Runtime.Serialization;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.Utilities.NetStandard;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Compare.Summaries;

/// <summary>
///     Container that encapsulates information regarding a specific PDF page.
/// </summary>
[DataContract]
[Serializable]
public class PageInformation
{
    /// <summary>
    ///     Index of corresponding page in PDF.
    /// </summary>
    /// <value>Page index.</value>
    [DataMember(EmitDefaultValue = true, IsRequired = true, Name = "pageIndex", Order = 0)]
    public int PageIndex { get; private set; }

    /// <summary>
    ///     Page width in points.
    /// </summary>
    /// <value>Page width.</value>
    [DataMember(EmitDefaultValue = true, IsRequired = true, Name = "pageWidth", Order = 1)]
    public double PageWidth { get; private set; }

    /// <summary>
    ///     Page height in points.
    /// </summary>
    /// <value>Page height.</value>
    [DataMember(EmitDefaultValue = true, IsRequired = true, Name = "pageHeight", Order = 2)]
    public double PageHeight { get; private set; }

    /// <summary>
    ///     Number of paragraphs on page.
    /// </summary>
    /// <value>Number of paragraphs</value>
    [DataMember(EmitDefaultValue = true, IsRequired = true, Name = "paragraphCount", Order = 3)]
    public int ParagraphCount { get; private set; }

    /// <summary>
    ///     Paragraphs on the page.
    /// </summary>
    /// <value>List of paragraph information.</value>
    [DataMember(EmitDefaultValue = true, IsRequired = true, Name = "paragraphs", Order = 4)]
    public IReadOnlyList<ParagraphInformation> Paragraphs { get; private set; }

    /// <summary>
    ///     Construct a new <see cref="PageInformation" /> object.
    /// </summary>
    /// <param name="pageIndex">Page index.</param>
    /// <param name="pageWidth">Page width.</param>
    /// <param name="pageHeight">Page height.</param>
    /// <param name="paragraphCount">Paragraph count.</param>
    /// <param name="paragraphs">Paragraphs on page.</param>
    public PageInformation(int pageIndex, double pageWidth, double pageHeight, int paragraphCount,
        IEnumerable<ParagraphInformation> paragraphs)
    {
        PageIndex = pageIndex;
        PageWidth = pageWidth;
        PageHeight = pageHeight;
        ParagraphCount = paragraphCount;
        // The paragraphs are copied into a new list, so a lazy sequence is read once here rather
        // than on every access. ParagraphCount is stored separately and is not checked against
        // this list.
        Paragraphs = paragraphs.ToList();
    }

    /// <summary>
    ///     Encode <see cref="PageInformation" /> as a string.
    /// </summary>
    /// <returns>Page Information</returns>
    public override string ToString()
    {
        // ToString returns the JSON form. The DataMember names and order define its property
        // names.
        return this.ToJson().AssertNotNull();
    }

    /// <summary>
    ///     Returns a <see cref="PageInformation" /> object from an instance of a
    ///     <see cref="Page" />.
    /// </summary>
    /// <param name="textExtractionPage">Instance of a <see cref="Page" />.</param>
    /// <returns>New instance of <see cref="PageInformation" />.</returns>
    public static PageInformation FromTextExtractionPage(Page textExtractionPage)
    {
        // Width and height are taken as given from the page size. The paragraph count and the
        // paragraph list both come from the same body text paragraphs, so they agree here.
        return new PageInformation(textExtractionPage.PageIndex,
            textExtractionPage.PageSize.Width,
            textExtractionPage.PageSize.Height,
            textExtractionPage.BodyText.Paragraphs.Count,
            textExtractionPage.BodyText.Paragraphs.Select(ParagraphInformation.FromTextExtractionParagraph));
    }
}
