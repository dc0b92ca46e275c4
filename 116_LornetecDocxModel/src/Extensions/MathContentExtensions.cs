/*
 * Merges adjacent MathText runs that share a style and revision inside paragraph containers. The
 * public extension passes through items with no MathText descendants and hands every other
 * container to the private container overload. That overload collects runs of sibling MathText
 * elements and asks the list overload to merge each run. It then splices the result into the
 * container in place and returns the same container object.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Math;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.Extensions
{
    public static class MathContentExtensions
    {
        public static IEnumerable<IParagraphContent> MergeConsecutiveMathTextWithSameStyleAndRevision(
            this IEnumerable<IParagraphContent> content)
        {
            return content.Select(
                c => c is not DocxContentContainer container || !container.Descendants<MathText>().Any()
                    ? c
                    : MergeConsecutiveMathTextWithSameStyleAndRevision(container));
        }

        private static IParagraphContent MergeConsecutiveMathTextWithSameStyleAndRevision(
            DocxContentContainer container)
        {
            // Tracks MathText elements already placed in a run, so a descendant that was collected
            // as a follower of an earlier element does not start a run of its own.
            HashSet<object> seen = [];
            List<List<MathText>> elementsToGroup = [];
            foreach (MathText mathText in container.Descendants<MathText>().ToArray())
            {
                if (!seen.Add(mathText))
                {
                    continue;
                }

                List<MathText> list = [mathText];
                DocxContent? priorMathText = mathText;
                // Extends the run through the following siblings while they are MathText, stopping
                // if the walk reaches the parent's first child.
                while (priorMathText!.Next is MathText prior && !ReferenceEquals(prior, mathText.Parent!.FirstChild))
                {
                    seen.Add(prior);
                    list.Add(prior);
                    priorMathText = priorMathText.Next;
                }

                elementsToGroup.Add(list);
            }

            foreach (List<MathText> mathText in elementsToGroup)
            {
                // A run of one element has nothing to merge and is left untouched in the tree.
                if (mathText.Count <= 1)
                {
                    continue;
                }

                IEnumerable<IRunContent> merged = MergeConsecutiveMathTextWithSameStyleAndRevision(mathText);
                // The merged runs are inserted ahead of the run's first element before the
                // original group is passed to Remove.
                mathText[0].AddBeforeSelf(merged);
                mathText.Remove();
            }

            return (IParagraphContent)container;
        }

        private static IEnumerable<IRunContent> MergeConsecutiveMathTextWithSameStyleAndRevision(
            List<MathText> mathText)
        {
            if (mathText.Count == 1)
            {
                return mathText;
            }

            // Example: "x"(S,R), "+"(S,R), "y"(T,R) group into "x+"(S,R) and "y"(T,R); a group of
            // one keeps its original object rather than a copy.
            return mathText.GroupAdjacent(t => (t.Style, t.Revision))
                .Select(group =>
                {
                    if (group.Count() == 1)
                    {
                        return group.Single();
                    }

                    (Style<RunProperties> style, Revision revision) = group.Key;
                    return new MathText(group.Select(t => t.Value).StringConcat())
                    {
                        Style = style,
                        Revision = revision,
                    };
                });
        }
    }
}
