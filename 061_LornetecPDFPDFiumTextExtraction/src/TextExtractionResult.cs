/*
 * Pairs an extracted Document with its DocumentClassification and derives text strings from it on
 * demand. Page-specific text is built from each page's header and footer elements and cached in
 * fields after the first read. Body text is held only through a weak reference and rebuilt if the
 * garbage collector has dropped it. Document and classifications carry JsonIgnore, so Json.NET
 * output holds the derived strings, and their getters run during serialization.
 */
using Lornetec.PDF.PDFiumTextExtraction.Classification;
using Lornetec.PDF.PDFiumTextExtraction.TextExtraction;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.PDF.PDFiumTextExtraction
{
    using Utilities.NetStandard.Extensions;

    /// <summary>
    /// Represents the point-in-time state of the document when extracting text from it.
    /// The document may change over time because of this process.
    /// Fortunately it also contains an immutable ranking of our confidence in all of our text extracted elements.
    /// </summary>
    /// <see cref="Classifier"/>
    public class TextExtractionResult
    {
        public TextExtractionResult(Document document, DocumentClassification classifications)
        {
            Document = document;
            Classifications = classifications;
        }

        /// <summary>
        /// Per page the order is header elements, separator, footer elements, separator; the array
        /// is built once, so later changes to Document.Pages are not reflected.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public IReadOnlyList<LabeledTextElement> PageSpecificTextElements =>
            _pageSpecificTextElements ??= Document.Pages
                .SelectMany(page => page.FloatingText.HeaderText.LabeledTextElements.Concat(new[] { page.LabeledParagraphSeparator })
                    .Concat(page.FloatingText.FooterText.LabeledTextElements)
                    .Concat(new[] { page.LabeledParagraphSeparator }))
                .ToArray();

        public string PageSpecificText => _pageSpecificText ??= PageSpecificTextElements.Select(e => e.TextElement.Text).StringConcat();

        [Newtonsoft.Json.JsonIgnore]
        public Document Document { get; }

        [Newtonsoft.Json.JsonIgnore]
        public DocumentClassification Classifications { get; }

        public string BodyText
        {
            get
            {
                // If the garbage collector has reclaimed the string, TryGetTarget fails and the
                // text is rebuilt below.
                if (_bodyText != null && _bodyText.TryGetTarget(out var alreadyComputedText))
                {
                    return alreadyComputedText;
                }

                var text = Document.BodyTextElements.Select(textElement => textElement.Text).StringConcat();
                // The existing weak reference is reused through SetTarget instead of being
                // replaced.
                if (_bodyText == null)
                {
                    _bodyText = new WeakReference<string>(text);
                }
                else
                {
                    _bodyText.SetTarget(text);
                }
                return text;
            }
        }

        private LabeledTextElement[] _pageSpecificTextElements;
        private string _pageSpecificText;
        private WeakReference<string> _bodyText = null;
    }
}
