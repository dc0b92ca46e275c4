/*
 * Checks one change for regions that are present but hold no rectangles. The change's kind decides
 * which side or sides count, and the one static method reads only that kind and the two regions.
 */
using System;

using Lornetec.PDF.Compare.Changes;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.PDF.Compare
{
    public static class ChangeSanityChecks
    {
        /// <summary>
        /// Determines if a Change has malformed regions
        ///
        /// Returns false if expected regions are null or exist but have no Rectangles, otherwise returns
        /// true.
        /// </summary>
        public static bool HasMalformedRegion(Change change)
        {
            // A side counts as malformed only when its region exists and has zero rectangles; a
            // null region is never malformed here.
            var malformedLeftRegion = change.LeftRegion != null &&
                                      change.LeftRegion.Rectangles.Count == 0;

            var malformedRightRegion = change.RightRegion != null &&
                                       change.RightRegion.Rectangles.Count == 0;

            switch (change.Kind)
            {
                case Change.ChangeKind.Match:
                    return malformedLeftRegion || malformedRightRegion;
                case Change.ChangeKind.Delete:
                    return malformedLeftRegion;
                case Change.ChangeKind.Insert:
                    return malformedRightRegion;
                case Change.ChangeKind.Replace:
                    return malformedLeftRegion || malformedRightRegion;
                case Change.ChangeKind.Move:
                    // A move is flagged only when both sides are malformed, unlike match and
                    // replace, where either side is enough.
                    return malformedLeftRegion && malformedRightRegion;
                case Change.ChangeKind.IgnoredChange:
                    // If the assertion does not stop execution, an ignored change is reported as
                    // malformed.
                    Assert.That(false, "ChangeSanityChecks should not be run on IgnoredChange");
                    return true;
                default:
                    throw new ArgumentOutOfRangeException(
                        nameof(change), change.Kind, "unexpected ChangeKind");
            }
        }
    }
}
