using System;
using Aspose.Words;
using Aspose.Words.Layout;

namespace Lornetec.Docx.Redline.RevisionLines
{
    internal static class LayoutEnumeratorExtensions
    {
        /// <summary>
        /// Steps forward at most maxSteps entities, 5 by default, looking for a span whose text is
        /// a prefix of the run text. For example, run text "hello world" matches a span "hello ".
        /// </summary>
        public static bool TryMoveForwardTo(this LayoutEnumerator layoutEnumerator, Run target, int maxSteps = 5)
        {
            var text = target.Text;

            // MoveNext is evaluated first, so the enumerator still advances on the step that
            // exhausts the budget.
            while (layoutEnumerator.MoveNext() && --maxSteps >= 0)
            {
                // NOTE: the layout entity's Text may only cover part of the run,
                // so we need to partially match the entire Text.

                var layoutEntityType = layoutEnumerator.Type;
                var entityText = layoutEnumerator.Text;

                if (layoutEntityType == LayoutEntityType.Span &&
                    entityText is not null &&
                    text.StartsWith(entityText, StringComparison.Ordinal))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Mirror of TryMoveForwardTo that walks backward, using the same prefix match and step
        /// limit.
        /// </summary>
        public static bool TryMoveBackwardTo(this LayoutEnumerator layoutEnumerator, Run target, int maxSteps = 5)
        {
            var text = target.Text;

            while (layoutEnumerator.MovePrevious() && --maxSteps >= 0)
            {
                // NOTE: we need to partially match the entire Text.

                var type = layoutEnumerator.Type;
                var entityText = layoutEnumerator.Text;

                if (type == LayoutEntityType.Span &&
                    entityText is not null &&
                    text.StartsWith(entityText, StringComparison.Ordinal))
                    return true;
            }

            return false;
        }
    }
}
