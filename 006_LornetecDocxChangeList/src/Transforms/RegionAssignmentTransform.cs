using Lornetec.Docx.ChangeList.Layout;
using Lornetec.Docx.ChangeList.Models.Primitives;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.Transforms
{
    /// <summary>
    /// Note:
    /// <para>
    /// This is related to the fix we're doing in 
    /// <see cref="Lornetec.Docx.Redline.Extensions.TagAssignmentPass"/>
    /// Simply, `OpenXmlUnits` does not return any `Bounds` for
    /// numbering tokens. However, there's potential bounds within
    /// `DocumentTableEntry`'s, where the bounds for the list of 
    /// numbers. So, we manually parse that out and assign it to that numbering token. 
    ///
    /// In XML, we store some properties that allow us to look up the correct
    /// sub item and index of that number token, so we can assign it this
    /// directly within this pass.
    /// <br/>
    /// However, I think the proper fix for this is to pass some sort of metadata of
    /// the underlying location of a given numbering token, which would be tracked
    /// alongside the bounding region.
    /// </para>
    /// 
    /// <para>
    /// This happens <see cref="Lornetec.Docx.ChangeList.Models.Tokens.NumberingToken"/>s that are *not*
    /// in their `Originate` pass, but a subsequent one - in which case, `RegionTransform`
    /// simply assigns them the parent Region.
    /// </para>
    /// 
    /// <para>
    /// In the event that it isn't present, is atomic token, or image token, it simply claims the last
    /// present region (which, should be most likely, the parent's - since it's not being assigned via Regions).
    /// </para>
    /// </summary>
    internal class RegionAssignmentTransform(
        DocxLayout layout, TokenId numberingTokenId
    )
    {
        public RootToken Run(RootToken token)
        {
            return token with
            {
                ChildTokens = token.ChildTokens.Select(Visit).AsImmutableList()
            };
        }

        /// <summary>
        /// Children are visited before the parent, so the _lastRegion fallback a parent sees comes
        /// from its last child. It also means a container's aggregate is built from children that
        /// already carry their assigned regions.
        /// </summary>
        private Token Visit(Token a)
        {
            if (a is ContainerToken container)
            {
                a = container with
                {
                    ChildTokens = container.ChildTokens.Select(Visit).AsImmutableList()
                };
            }

            // attempt to assign region
            var region = NullableRegion(a);

            // just return the token if its null
            if (region == null) return a;
            UpdateRegion(a, region);

            // create a copy of the token with the assigned region
            return a with
            {
                Region = region
            };
        }

        /// <summary>
        /// This carries state from one Visit to the next, so the result depends on visit order and
        /// one instance should not be shared across concurrent runs.
        /// </summary>
        private SimpleRegion? _lastRegion;

        private void UpdateRegion(
            Token a,
            ImmutableList<SimpleRegion>? region
        )
        {
            // An image or any token that is not RunContentToken clears the trailing region, so a
            // later fallback only ever chains from run content.
            if (a is ImageToken or not RunContentToken)
            {
                _lastRegion = null;
                return;
            }

            // A run token with no regions keeps the previous trailing region rather than clearing
            // it.
            if (region is null or { Count: <= 0 })
            {
                return;
            }

            // Only the last region counts, because the dummy fallback trails the most recent run's
            // final region.
            _lastRegion = region[^1];
        }

        /// <summary>
        /// Strategy:
        ///
        /// 1. if token equals Region -> add region
        /// 2. if (type == container) -> aggregate childtokens. 
        /// 3. if not container, but has an atomic parent, don't.
        /// </summary>
        private readonly
            Dictionary<int, ImmutableList<SimpleRegion>>
            _numberingRegions = layout.GetRegionByPageIndex(numberingTokenId);

        /// <summary>
        /// The order of lookups matters: a direct layout region comes first, then the container
        /// aggregate, then numbering via the paragraph, and finally the dummy trailing region. A
        /// null result leaves the token without a region.
        /// </summary>
        private ImmutableList<SimpleRegion>? NullableRegion(Token a)
        {
            // lookup token region
            if (layout.TryGetRegion(a.Id, out var region))
            {
                // if it's an atomic token, e.g. math,
                // we want to include all regions (every
                // token can have more than 1 region)
                var bounding_regions = a is MathToken ?
                    region.BoundingRegion() : region;

                return bounding_regions;
            }

            switch (a)
            {
                // aggregate
                case ContainerToken container:
                    return container.ChildTokens.
                    AggregateRegions();

                // Comments and bookmarks return null before the dummy fallback, so they never take
                // the trailing region and never reset _lastRegion.
                case CommentReferenceToken or BookmarkToken:
                    return null;

                // handle numbering token
                case NumberingToken n:
                    if (layout.TryGetRegion(n.ParagraphTokenId, out var pRegion))
                    {
                        return HandleNumberingOnPage(
                            n, pRegion
                        );
                    }

                    // A numbering token whose paragraph has no region falls through to the dummy
                    // trailing region. A null from HandleNumberingOnPage is returned as is and
                    // does not fall through.
                    break;
            }

            // lastly, if there's nothing, we just dummy this thing up
            return _lastRegion.CreateDummyTrailingRegion();
        }

        /// <summary>
        /// Handle Listing Commands for Numbering Regions
        /// <para>
        /// Default Strategy: get the context page,
        /// get the single region (with N associated rectangles),
        /// take the I'th associated rectangle,
        /// associate this to the trailing numbered token,
        /// and return that.
        /// </para>
        /// </summary>
        private ImmutableList<SimpleRegion>? HandleNumberingOnPage(
            NumberingToken token,
            ImmutableList<SimpleRegion> region // should always be 1
        )
        {
            // parent paragraph token is always the 
            // default. 
            var regionItem = region[0];
            // Only the first paragraph region and its first rectangle are used, so numbering on a
            // paragraph that spans pages is matched only on its first page.
            var pageIndex = regionItem.PageIndex;
            var bounds = regionItem.Rectangles[0];

            // either u get region, as fallback
            if (!_numberingRegions.TryGetValue(pageIndex, out var fallbackRegion))
            {
                // A page with no numbering regions leaves the token without a region.
                return null;
            }

            Assert.That(
                fallbackRegion.Count == 1,
                "there should only be a single region per page (with many rectangles)"
            );

            // get regions within the parent fragment...
            var rectangles = fallbackRegion.
                Single().
                Rectangles.Where(r => bounds.Contains(r.Center)).ToList();

            // if we DONT have anything, then this is totally wrong. 
            // do not crash - just return this numbering token
            if (!rectangles.Any() ||
                rectangles.Count <= token.RectangleIndex)
            {
                return null;
            }

            // RectangleIndex picks among the numbering rectangles whose centers lie inside the
            // paragraph bounds, in their stored order. For example, index 1 with three matches
            // takes the second one.
            var rect = rectangles[token.RectangleIndex];
            // The paragraph's page index is kept and only its rectangles are swapped for the
            // single chosen one.
            return new ImmutableList<SimpleRegion>(
                (regionItem with
                {
                    Rectangles = new[] { rect }.AsImmutableList()
                }).ToEnumerable()
            );
        }
    }
}
