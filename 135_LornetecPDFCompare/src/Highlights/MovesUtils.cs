/*
 * Reports whether the move that a change belongs to contains any real edit, by looking up its main
 * move and scanning that move's sub-changes.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Compare.Changes;


namespace Lornetec.PDF.Compare.Highlights
{
    public static class MovesUtils
    {
        public static bool CheckIfMoveHasInnerEdits(Change change, Dictionary<int, SerializedMove> serializedMoves)
        {
            // Sub-moves share their main move's entry, so the lookup uses the main id; a missing
            // entry means false.
            int mainMoveId = new MoveId(change.MoveId).MainMoveId;
            if (!serializedMoves.TryGetValue(mainMoveId, out SerializedMove serializedMove))
                return false;
            // True as soon as one sub-change is neither a match nor ignored; a move with no
            // sub-changes gives false.
            return serializedMove.SubChanges.SelectMany(kvp => kvp.Value)
                .Any(ch => ch.IsMatch == false && ch.IsIgnored == false);
        }
    }
}
