/*
 * Assembles a change set from highlighted changes, ignored regions and a per-move map of
 * sub-change arrays, but only when the comparison's algorithm settings enable the newer output;
 * otherwise Run yields null. Run first folds the move-linked delete/insert changes into serialized
 * moves, one per key of the sub-change map. Each move joins its cut and paste texts and regions in
 * the order the changes arrive. Run then hands those moves, with the original changes and ignored
 * regions, to the change set.
 */
using System.Linq;
using System.Text;
using System.Collections.Generic;

using Lornetec.PDF.Common;
using Lornetec.PDF.Compare.Changes;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Compare
{
    /// <summary>
    /// <para>Constructs a <see cref="Lornetec.PDF.Compare.Changes.ChangeSet"/> in a way that
    /// can be serialized, and read on non-.NET platforms.</para>
    /// </summary>
    public class ChangeSetBuilder
    {
        /// <summary>
        /// Read only for the algorithm setting that gates Run.
        /// </summary>
        private readonly ComparisonContext _comparisonContext;

        public ChangeSetBuilder(ComparisonContext comparisonContext)
        {
            _comparisonContext = comparisonContext;
        }

        /// <summary>
        /// Builds the <see cref="Lornetec.PDF.Compare.Changes.ChangeSet"/>.
        /// </summary>
        /// <param name="highlightChanges">Changes to be highlighted</param>
        /// <param name="ignoredRegions">Regions to produce to the user</param>
        /// <param name="subChangeMap">
        /// The compact representation of <paramref name="highlightChanges"/>
        /// used to construct <see cref="Lornetec.PDF.Compare.Changes.SerializedMove"/>s
        /// </param>
        public ChangeSet Run(
            Change[] highlightChanges,
            IgnoredRegions ignoredRegions,
            Dictionary<int, List<Change[]>> subChangeMap)
        {
            //  Preclude any changes to existing behavior
            if (!_comparisonContext.AlgoConfig.OutputChangesV2Plus)
                return null;
            
            // The moves sequence is lazy; the ToArray call below runs it once, before the change
            // set is made.
            var moves = GetSerializedMoves(highlightChanges, subChangeMap);

            return new ChangeSet(
                highlightChanges, 
                ignoredRegions, 
                moves.ToArray()
            );
        }

        /// <summary>
        /// Constructs the <see cref="Lornetec.PDF.Compare.Changes.SerializedMove"/>s
        /// contained within <paramref name="changes"/>
        ///
        /// <para>This should be re-examined before enabling a user-facing pdf changeset api.</para>
        /// 
        /// </summary>
        private static IEnumerable<SerializedMove> GetSerializedMoves(
            IEnumerable<Change> changes, 
            Dictionary<int, List<Change[]>> subChangeMap
        )
        {
            // These maps are indexed by move id without inserting first, so the code depends on
            // them to supply a starting value for a new key.
            var cutTexts = new DefaultDictionary<int, StringBuilder>();
            var pasteTexts = new DefaultDictionary<int, StringBuilder>();
            var cutRegions = new DefaultDictionary<int, List<RegionInformation>>();
            var pasteRegions = new DefaultDictionary<int, List<RegionInformation>>();
            // For each move id, maps every boundary index seen on a linked change to that index's
            // sub-change array from subChangeMap.
            var boundaries = new DefaultDictionary<int, Dictionary<int, Change[]>>();
            foreach (var change in changes)
            {
                if (change.IsMoveLinkedDelIns)
                {
                    // The move id has the form id-boundary, so "3-1" gives move 3 and boundary 1;
                    // with no dash, both parts read the same number.
                    var entries = change.MoveId.Split('-');
                    var moveId = entries.First().ToInt();
                    var boundaryIndex = entries.Last().ToInt();
                    
                    // Both lookups must succeed: a move id absent from subChangeMap, or a boundary
                    // past the end of its list, throws. Changes that share a boundary write the
                    // same entry again.
                    boundaries[moveId][boundaryIndex] = subChangeMap[moveId][boundaryIndex];
                    
                    if (change.IsCut)
                    {
                        Assert.That(change.LeftRegion != null, "Cut is missing left region");
                        cutTexts[moveId].Append(change.LeftText);
                        cutRegions[moveId].Add(change.LeftRegion);
                    }
                    else if (change.IsPaste)
                    {
                        Assert.That(change.RightRegion != null, "Paste is missing right region");
                        pasteTexts[moveId].Append(change.RightText);
                        pasteRegions[moveId].Add(change.RightRegion);
                    }
                    else
                    {
                        throw new System.InvalidOperationException("MoveLinkedDelIns is neither cut not paste?");
                    }
                }
            }
            
            // One move is produced per key of subChangeMap, not per move seen among the changes,
            // so a key with no linked cut or paste still yields a move.
            return subChangeMap.Keys.Select(moveId => new SerializedMove(
                moveId: moveId, 
                leftText: cutTexts[moveId].ToString(), 
                rightText: pasteTexts[moveId].ToString(), 
                leftRegions: cutRegions[moveId].ToArray(),
                rightRegions: pasteRegions[moveId].ToArray(), 
                subChanges: boundaries[moveId]
              )
            );
        }
    }
}
