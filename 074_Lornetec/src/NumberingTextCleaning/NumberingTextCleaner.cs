using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Utilities.NetStandard.Extensions;

namespace NumberingTextCleaning;

/// <summary>
///     Cleans up "washed" numbering text in revised paragraphs.
/// </summary>
/// <remarks>
///     When a paragraph with automatic (<w:numPr>) numbering has enough tracked changes to the paragraph content, Word will
///     gradually substitute
///     the numPr (which is treated as a numbering field code) with actual plain text in the numbering string, which persists
///     if you then
///     select, cut, and paste the numbering to a new paragraph out of the same list.  This class cleans up that washed text
///     so that our numbering logic can kick in and deal with the change correctly.
/// </remarks>
internal sealed class NumberingTextCleaner
{
    public static void CleanDocument(DocxModel docx)
    {
        foreach (var part in docx.ContentPartRoots)
        {
            foreach (var paragraph in part.Descendants<Paragraph>())
            {
                CleanNumberingText(paragraph);
            }
        }
    }

    private static void CleanNumberingText(Paragraph p)
    {
        // Don't touch paragraphs where the paragraph marker may have already changed since this may fuck up our attempts to make structural
        // tracked changes involving the paragraph marker.
        if (p.ParagraphMarkerRevision != null)
            return;

        var nv = p.PreviousNumberingValue;
        var ncv = p.CurrentNumberingValue;
        
        if (nv != null)
        {
            // Numbering present both before and after the change needs no cleanup.
            if (ncv != null)
            {
                return;
            }

            // The numbering was deleted, so clean the text out of any inserted runs that match it exactly.
            if (TrySplitMatchingText(p.Content.TakeWhile(IsRevisedOrAnchor)
                                        .Where(c => c is IRevisable { Revision: Revision.Insert }),
                                     nv, out var prefix))
            {
                p.PreviousNumberingValue = null;

                // Also remove any numPr property that may be on the paragraph mark, since afaik Word doesn't bother
                // with these anymore if all the runs are washed...
                p.SetStyle(p.Style.WithoutPreviousProperty<NumPr>());

                // The matched inserted text becomes unrevised text at the start of the paragraph,
                // so it reads as ordinary content instead of inserted numbering.
                prefix.ForEach(t => (t as IRevisable).AssertNotNull().SetRevision(null));
                p.AddFirst(prefix);
            }
        }
        else if (ncv != null)
        {
            // The numbering was added, so just record it.
            if (TrySplitMatchingText(p.Content.TakeWhile(IsRevisedOrAnchor)
                                        .Where(c => c is IRevisable { Revision: Revision.Delete }),
                                     ncv, out var prefix))
            {
                p.PreviousNumberingValue = ncv;
            }
        }
    }

    private static bool IsRevisedOrAnchor(IParagraphContent c) =>
        c is IRevisable { Revision: Revision.Delete or Revision.Insert }
            or BookmarkStart or BookmarkEnd
            or CommentRangeStart or CommentRangeEnd;

    /// <summary>
    /// The matcher accepts optional leading whitespace, the exact numbering text, then optional
    /// trailing whitespace. Each matcher keeps its position between calls, so the text may be
    /// spread over several runs; for "1.2 " split as "1." and "2 ", the first run is taken whole
    /// and the second finishes the match.
    /// </summary>
    private static bool TrySplitMatchingText(IEnumerable<IParagraphContent> paragraphContent, string expectedText,
                                             out List<IParagraphContent> foundContent)
    {
        foundContent = new List<IParagraphContent>();
        var foundSplitSwappableContent = new List<IParagraphContent>();

        var textMatcher = new SequenceMatcher(new IMatcher[]
                                                  {
                                                      new WhitespaceMatcher(),
                                                      new LiteralMatcher(expectedText, StringComparison.Ordinal),
                                                      new WhitespaceMatcher()
                                                  });

        foreach (var c in paragraphContent)
        {
            // Any candidate that is not a text run, such as a bookmark or comment anchor that
            // passed the filter, stops the match.
            if (c is not Text text)
                return false;

            var matchedLength = textMatcher.Match(text.Value);

            // A run consumed in full may still be part of the numbering, so keep collecting until
            // a run is only partly matched or the runs end.
            if (matchedLength == text.Value.Length)
            {
                foundSplitSwappableContent.Add(text);
                continue;
            }

            // A partly matched run ends the search, and it only counts if the whole numbering text
            // has been seen by then.
            if (!textMatcher.IsComplete())
                return false;

            // Found runs are detached from the paragraph here, and the caller decides whether to
            // reinsert them.
            foundSplitSwappableContent.ForEach(t => t.Remove());

            // Split the run at the match boundary: the matched head joins the found content and
            // the remainder stays in place as a new run with the same formatting.
            if (matchedLength > 0)
            {
                foundSplitSwappableContent.Add(Text.CreateFromTemplate(text, text.Value.Substring(0, matchedLength)));
                text.ReplaceWith(Text.CreateFromTemplate(text, text.Value.Substring(matchedLength)));
            }

            foundContent = foundSplitSwappableContent;
            return true;
        }

        // All runs were consumed without a partial run; succeed only if the numbering text was
        // fully matched. An empty sequence never completes, because the literal matcher has
        // matched nothing.
        if (textMatcher.IsComplete())
        {
             foundSplitSwappableContent.ForEach(t => t.Remove());
            foundContent = foundSplitSwappableContent;
            return true;
        }

        return false;
    }

    internal sealed class LiteralMatcher(string expectedText, StringComparison stringComparison) : IMatcher
    {
        private readonly StringComparison _stringComparison = stringComparison;
        private readonly string _expectedText = expectedText;
        private int _i;

        public int Match(string s)
        {
            // Compares only the part of the expected text still unmatched, capped by the input
            // length, so a run shorter than the remainder can match a piece of it. Any mismatch
            // returns 0 without advancing.
            var length = Math.Min(_expectedText.Length - _i, s.Length);
            if (!_expectedText.Substring(_i, length).Equals(s.Substring(0, length), _stringComparison))
                return 0;
            
            _i += length;
            return length;
        }

        public bool IsComplete() => _i == _expectedText.Length;
    }

    internal sealed class SequenceMatcher(params IMatcher[] matchers)
      : IMatcher
    {
      private readonly IReadOnlyList<IMatcher> _matchers = matchers;
      private int _i;

      public int Match(string s)
      {
        var matched = 0;
        // Each matcher consumes what it can. When the input runs out, the current matcher stays
        // active for the next run; otherwise it must be complete before the rest of the string
        // goes to the next matcher.
        while (_i < _matchers.Count)
        {
          var textMatched = _matchers[_i].Match(s);
          matched += textMatched;

          if (textMatched == s.Length)
            break;

          // A matcher that stopped early without being complete rejects the whole string.
          if (!_matchers[_i].IsComplete())
            return 0;

          ++_i;
          s = s.Substring(textMatched);
        }

        return matched;
      }

      public bool IsComplete() =>
        _matchers.Skip(_i).All(m => m.IsComplete());
    }

    internal sealed class WhitespaceMatcher
      : IMatcher
    {
      /// <summary>
      /// Matches leading whitespace only and never fails, since zero whitespace is acceptable.
      /// </summary>
      public int Match(string s) =>
        s.TakeWhile(c => char.IsWhiteSpace(c)).Count();

      public bool IsComplete() =>
        true;
    }

    internal interface IMatcher
    {
      /// <summary>
      ///     Matches as much text as possible at the start of the given string.
      /// </summary>
      /// <param name="s"></param>
      /// <returns>The length of matched text.</returns>
      int Match(string s);
      /// <summary>
      ///     When called after <see cref="Match" /> has returned a value that is less than the string length,
      ///     returns whether or not the text had enough matching text to sufficiently match the pattern that this matcher
      ///     represents.
      /// </summary>
      /// <returns></returns>
      bool IsComplete();
    }
}
