/*
 * Duplicates a root token's children once per page when they span more than one page, so each copy
 * carries only the regions for its own page. FindPages gathers the distinct page indices found in
 * the children's regions, and Run builds one full copy of the child list per page index. Redefine
 * gives every copied token a new id from the shared state and records that it derives from the
 * source token.
 */
using Lornetec.Docx.ChangeList.Models.Primitives;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.Transforms
{
    /// <summary>
    /// Strategy
    /// 1. enumerates regions
    /// 2. distinct, map to pages
    /// 3. copy entire token, for each page...
    /// </summary>
    /// <param name="state"></param>
    internal class SplitByPageTransform(ChangeListState state)
    {
        public RootToken Run(RootToken root)
        {
            var pages = FindPages(root).
                ToList();

            // With zero or one page there is nothing to split; children with regions on pages 1
            // and 3 give two pages and two copies of every child.
            if (pages.Count <= 1)
                return root;

            var tokens = pages
                .SelectMany(page =>
                    root.ChildTokens.Select(t =>
                        Redefine(t, page)
                    )
                );

            var final = root with
            {
                ChildTokens = tokens.AsImmutableList()
            };

            return final;
        }

        /// <summary>
        /// Semantically, "find all pages in the root token".
        /// </summary>
        private static IEnumerable<int> FindPages(RootToken a)
        {
            return a.ChildTokens
                .Where(t => t.Region is not null)
                .SelectMany(t => t.Region!)
                .Select(r => r.PageIndex)
                .Distinct()
                .Ordered();
        }

        private Token Redefine(Token t, int page)
        {
            var id = state.TokenIdManager.GetNextTokenId();
            state.Provenance.Derive(id, [t]);

            // A token without regions gets an empty region on this page; a token whose regions all
            // lie on other pages ends up with an empty list.
            var region = t.Region is { Count: > 0 }
                ? t.Region.
                    Where(r => r.PageIndex == page).
                    AsImmutableList()
                : new[]
                {
                    new SimpleRegion(page, new ImmutableList<Rectangle>())
                }.AsImmutableList();

            var a = t with
            {
                Region = region,
                Id = id
            };

            // Only containers recurse, so their descendants also get new ids and page-filtered
            // regions.
            if (a is not ContainerToken container)
                return a;

            var tokens = container.ChildTokens.Select(
                tt => Redefine(tt, page)
            ).AsImmutableList();

            var final = container with
            {
                ChildTokens = tokens
            };
            return final;
        }
    }
}
