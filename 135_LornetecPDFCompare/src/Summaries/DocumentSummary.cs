using Lornetec.PDF.PDFiumTextExtraction;
using System.Runtime.Serialization;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Compare.Summaries;

/// <summary>
/// Document description summaries.
/// </summary>
[DataContract]
[Serializable]
public class DocumentSummary
{
    // dataclass for summarizing how many words and pages and characters document has
    /// <summary>
    /// Number of pages in the document summary.
    /// </summary>
    /// <value>Number of pages.</value>
    [DataMember(EmitDefaultValue = true, IsRequired = true, Name = "pageCount", Order = 0)]
    public int PageCount { get; private set; }

    /// <summary>
    /// Number of characters in the document summary.
    /// </summary>
    /// <value>Number of characters.</value>
    [DataMember(EmitDefaultValue = true, IsRequired = true, Name = "characterCount", Order = 1)]
    public int CharacterCount { get; private set; }

    /// <summary>
    /// Number of words in the document summary.
    /// </summary>
    /// <value>Number of words.</value>
    [DataMember(EmitDefaultValue = true, IsRequired = true, Name = "wordCount", Order = 2)]
    public int WordCount { get; private set; }

    /// <summary>
    /// Construct a <see cref="DocumentSummary"/>.
    /// </summary>
    /// <param name="characterCount">Number of characters</param>
    /// <param name="wordCount">Number of words/</param>
    /// <param name="pageCount">Number of pages.</param>
    public DocumentSummary(int characterCount, int wordCount, int pageCount)
    {
        // The values are stored as given. Counts are not checked against each other or for being
        // negative.
        CharacterCount = characterCount;
        WordCount = wordCount;
        PageCount = pageCount;
    }

    /// <summary>
    /// Generate a summary from a <see cref="TextExtractionResult"/>.
    /// </summary>
    /// <param name="textExtractionResult">Input result object</param>
    /// <returns><see cref="DocumentSummary"/></returns>
    public static DocumentSummary FromTextExtractionResult(TextExtractionResult textExtractionResult)
    {
        // Header, footer and watermark words are counted apart from the body text, so they are
        // included in the totals.
        var pageSpecificElements = GetAllPageSpecificElements(textExtractionResult)
            .SelectMany(c => c.TextElements)
            .Where(te => te is Word)
            .ToArray();

        // Characters are the body text length plus the length of each page-specific word. Words
        // are the body word count plus one per page-specific word. For example, a body of 100
        // characters and 20 words, plus two 5-letter footer words, gives 110 characters and 22
        // words.
        return new DocumentSummary(
            textExtractionResult.BodyText.Length +
            pageSpecificElements.Sum(w => w.Length),
            textExtractionResult.BodyText.CountWords() + pageSpecificElements.Length,
            textExtractionResult.Document.Pages.Length
        );
    }

    /// <summary>
    /// Yields three contents per page: footer, header and watermark, in that order. A document with
    /// 3 pages gives 9 items.
    /// </summary>
    private static IEnumerable<Page.Content> GetAllPageSpecificElements(TextExtractionResult extractionResult)
    {
        foreach (var p in extractionResult.Document.Pages)
        {
            var floatingText = p.FloatingText;
            yield return floatingText.FooterText;
            yield return floatingText.HeaderText;
            yield return floatingText.WatermarkText;
        }
    }
}
