/*
 * TextInformation is the serializable summary of a whole extracted document: its page count and
 * one PageInformation per page, built by FromTextExtractionResult. ToString returns the JSON from
 * ToJson.
 */
using System;
using Lornetec.Utilities.NetStandard.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Lornetec.Json;
using Lornetec.PDF.Compare.Summaries;
using Lornetec.PDF.PDFiumTextExtraction;

namespace Lornetec.PDF.Compare.Summaries
{
    [DataContract, Serializable]
    public class TextInformation
    {
        [DataMember(Name = "pageCount", IsRequired = true, EmitDefaultValue = true, Order = 0)]
        public int PageCount { get; private set; }

        [DataMember(Name = "pages", IsRequired = true, EmitDefaultValue = true, Order = 1)]
        public IReadOnlyList<PageInformation> Pages { get; private set; }

        public TextInformation(
            int pageCount,
            IEnumerable<PageInformation> pages
        )
        {
            // The constructor does not check PageCount against the number of pages supplied.
            PageCount = pageCount;
            Pages = pages.ToList();
        }

        public override string ToString()
        {
            return this.ToJson().AssertNotNull();
        }
        
        public static TextInformation FromTextExtractionResult(
            TextExtractionResult textExtractionResult)
        {
            // The Select is lazy; the constructor's ToList runs it, converting each page exactly
            // once. The count comes from the same Pages array.
            return new TextInformation(
                textExtractionResult.Document.Pages.Length,
                textExtractionResult.Document.Pages.Select(PageInformation.FromTextExtractionPage)
            );
        }
    }
}
