/*
 * Walks a layout enumerator forward or backward for a few steps, looking for a span whose text
 * begins the given run's text; the enumerator keeps its new position afterward.
 */
using System;
using Aspose.Words.Layout;

namespace LayoutTextSearch {
    internal static class LayoutEnumeratorExtensions {
        public static bool HasMatchingEntityAhead(this LayoutEnumerator enumerator, Aspose.Words.Run run, int maxSteps = 5) {
            var runText = run.Text;

            // MoveNext runs before the counter drops, so with maxSteps 5 five entities are
            // checked, but a sixth move leaves the enumerator one past them; with 0 it moves once
            // and returns false.
            while (enumerator.MoveNext() && --maxSteps >= 0) {
                var type = enumerator.Type;
                var text = enumerator.Text;

                // Prefix test, so a span holding only the start of the run's text counts as a
                // match.
                if (type == LayoutEntityType.Span && text != null && runText.StartsWith(text, StringComparison.Ordinal)) {
                    return true;
                }
            }

            return false;
        }

        public static bool HasMatchingEntityBehind(this LayoutEnumerator enumerator, Aspose.Words.Run run, int maxSteps = 5) {
            var runText = run.Text;

            // Same step counting as the forward search, mirrored backward.
            while (enumerator.MovePrevious() && --maxSteps >= 0) {
                var type = enumerator.Type;
                var text = enumerator.Text;

                if (type == LayoutEntityType.Span && text != null && runText.StartsWith(text, StringComparison.Ordinal)) {
                    return true;
                }
            }

            return false;
        }
    }
}
