/*
 * Splits a deleted/inserted text pair into pieces so that shared runs of quotation characters at
 * either end are tagged as quotation-mark edits, while the text between them stays an ordinary
 * edit. AppliesTo decides whether a pair qualifies; Tag then counts the quote runs at both ends of
 * each side, takes the shorter run, and cuts each string into prefix, middle and suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Chars;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.Diff.SpecialHandling
{
    internal class QuotationEditTagger : IDelInsTagger, IDelInsFilter
    {
        /// <summary>
        /// Quotation characters are the union of the opening-quote, closing-quote and apostrophe
        /// sets from CharCode.
        /// </summary>
        private static readonly HashSet<char> _quotationChars
            = CharCode.OpenQuotation.Union(CharCode.CloseQuotation).Union(CharCode.Apostrophe).ToHashSet();

        private readonly bool _shouldHandleQuotationEdits;

        public QuotationEditTagger(bool shouldIgnoreQuoteEdits)
        {
            _shouldHandleQuotationEdits = shouldIgnoreQuoteEdits;
        }

        /// <summary>
        /// Each side must be non-empty and have a quotation character at its first or last
        /// position.
        /// </summary>
        public bool AppliesTo(TaggedDelIns delIns) =>
            _shouldHandleQuotationEdits &&
            StartsWithQuote(delIns.Del) && StartsWithQuote(delIns.Ins);

        /// <summary>
        /// With Q as a quotation character, Del "QabcQ" and Ins "QQabdQ" give common leading 1 and
        /// trailing 1, so Tag yields ("Q","Q") as a quote edit, ("abc","Qabd") untagged, and
        /// ("Q","Q") as a quote edit.
        /// </summary>
        public IEnumerable<TaggedDelIns> Tag(TaggedDelIns delIns)
        {
            // Find the number of shared leading & trailing quotes
            var (delLeading, delTrailing) = OuterWhitespace(delIns.Del);
            var (insLeading, insTrailing) = OuterWhitespace(delIns.Ins);
            int commonLeading = System.Math.Min(delLeading, insLeading);
            // An all-quote string counts its full length as both leading and trailing, so trailing
            // is capped at what remains after the leading run; this keeps prefix plus suffix
            // within each string's length.
            int commonTrailing = System.Math.Min(
                System.Math.Min(delTrailing, delIns.Del.Length - commonLeading),
                System.Math.Min(insTrailing, delIns.Ins.Length - commonLeading)
            );

            var (delInnerStart, delExtra, delEnd) = Removed(delIns.Del, commonLeading, commonTrailing);
            var (insInnerStart, insExtra, insEnd) = Removed(delIns.Ins, commonLeading, commonTrailing);

            if (commonLeading > 0)
                yield return
                    new TaggedDelIns(delInnerStart, insInnerStart,
                        SpecialTreatment.QuotationMarkEdit);

            // The middle piece is emitted when either side has text between the shared runs.
            if (delExtra.Length > 0 || insExtra.Length > 0)
                yield return new TaggedDelIns(delExtra, insExtra, SpecialTreatment.None);
            if (commonTrailing > 0)
                yield return
                    new TaggedDelIns(delEnd, insEnd, SpecialTreatment.QuotationMarkEdit);
        }

        /// <returns>(leading quotation character count, trailing quotation character count)</returns>
        private static (int leading, int trailing) OuterWhitespace(string target) =>
            (LeadingWhitespaceCount(target), target.Length - TrailingWhitespaceCount(target) - 1);

        private static bool StartsWithQuote(string a)
        {
            if (a.Length == 0)
                return false;
            return _quotationChars.Contains(a[0]) || _quotationChars.Contains(a[a.Length - 1]);
        }

        private static (string, string, string) Removed(string target, int prefixLen, int suffixLen)
        {
            Assert.That(target.Length >= prefixLen + suffixLen, "target.Length >= prefixLen + suffixLen");
            var removedCount = target.Length - prefixLen - suffixLen;
            return (target.Substring(0, prefixLen), target.Substring(prefixLen, removedCount),
                target.Substring(prefixLen + removedCount));
        }

        /// <returns>
        /// the number of quotation characters at the start of a
        /// or a.Length if a only contains quotation characters
        /// </returns>
        private static int LeadingWhitespaceCount(string a)
        {
            for (int i = 0; i < a.Length; ++i)
                if (!_quotationChars.Contains(a[i]))
                    return i;
            return a.Length;
        }

        /// <returns>
        /// the index of the last non-quotation character in a
        /// or -1 if a only contains quotation characters
        /// </returns>
        private static int TrailingWhitespaceCount(string a)
        {
            // Scanning from the end, the index of the last non-quotation character lets
            // OuterWhitespace compute the trailing run as Length - index - 1.
            for (int i = a.Length - 1; i >= 0; --i)
                if (!_quotationChars.Contains(a[i]))
                    return i;
            return -1;
        }
    }
}
