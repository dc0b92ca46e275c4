/*
 * Searches a layout enumerator forward or backward from its current entity for a span whose text
 * is a prefix of the run's text. On a match the enumerator stays on that span, so callers can read
 * its rectangle and page index.
 */
using Aspose.Words;
using Aspose.Words.Layout;
using System;

namespace LayoutExtensions
{
  internal static class LayoutEnumeratorExtensions
  {
    public static bool FindMatchingBookmarkForward(this LayoutEnumerator enumerator, Run run, int initialLimit = 5)
    {
      string text = run.Text;
      int limit = initialLimit;
      // MoveNext runs before the decrement. With the default 5, limit goes 4 down to 0, so five
      // entities are checked. On giving up, the enumerator has still stepped one more time.
      while (enumerator.MoveNext() && --limit >= 0)
      {
        string entityText = enumerator.Text;
        if (enumerator.Type is LayoutEntityType.Span &&
            entityText is not null &&
            text.StartsWith(entityText, StringComparison.Ordinal))
          return true;
      }

      return false;
    }

    public static bool FindMatchingBookmarkBackward(this LayoutEnumerator enumerator, Run run, int initialLimit = 5)
    {
      string text = run.Text;
      int limit = initialLimit;
      while (enumerator.MovePrevious() && --limit >= 0)
      {
        string entityText = enumerator.Text;
        if (enumerator.Type is LayoutEntityType.Span &&
          entityText is not null &&
          text.StartsWith(entityText, StringComparison.Ordinal))
          return true;
      }

      return false;
    }
  }
}
