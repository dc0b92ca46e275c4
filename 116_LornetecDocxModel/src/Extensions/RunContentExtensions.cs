/*
 * Merges adjacent plain Text runs in paragraph content when they share style, revision and custom
 * revision. The public iterator buffers each unbroken stretch of Text. It emits the merged stretch
 * when a non-Text item or the end arrives, and passes every other item through unchanged in its
 * original position.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.Extensions
{
    public static class RunContentExtensions
    {
        public static IEnumerable<IParagraphContent> MergeConsecutiveTextWithSameStyleAndRevision(
            this IEnumerable<IParagraphContent> content)
        {
            // Buffer reused for each stretch of consecutive Text items.
            var text = new List<Text>();

            foreach (var c in content)
            {
                if (c is Text t)
                {
                    text.Add(t);
                    continue;
                }

                if (text.Any())
                {
                    foreach (var run in MergeConsecutiveTextWithSameStyleAndRevision(text))
                    {
                        yield return run;
                    }

                    // Cleared only after the merged runs are fully yielded, because the lazy merge
                    // reads this same list.
                    text.Clear();
                }

                yield return c;
            }

            if (text.Any())
            {
                foreach (var run in MergeConsecutiveTextWithSameStyleAndRevision(text))
                {
                    yield return run;
                }
            }
        }

        private static IEnumerable<IRunContent> MergeConsecutiveTextWithSameStyleAndRevision(
            List<Text> text)
        {
            if (text.Count == 1)
            {
                return text;
            }

            // Example: "He"(S), "llo"(S), " "(U) become "Hello"(S) and " "(U); the merged Text's
            // RunIds combine those of its source runs via RunProvenance.Concat.
            return text.GroupAdjacent(t => (t.Style, t.Revision, t.CustomRevision))
                .Select(
                    group =>
                    {
                        if (group.Count() == 1)
                        {
                            return group.Single();
                        }

                        (Style<RunProperties>? style, Revision? revision, CustomRevision? customRevision) = group.Key;
                        return new Text(group.Select(t => t.Value).StringConcat())
                        {
                            Style = style,
                            Revision = revision,
                            CustomRevision = customRevision,
                            RunIds = RunProvenance.Concat(group),
                        };
                    });
        }
    }
}
