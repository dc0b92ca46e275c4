/*
 * Plain mutable holder pairing left and right index lists with groups of Change objects; it has no
 * logic.
 */
using Lornetec.PDF.Compare.Changes;

namespace Lornetec.PDF.Compare
{
    internal sealed class ChangeGroupSet
    {
        public List<int> LeftIndices { get; set; }

        public List<int> RightIndices { get; set; }

        public List<List<Change>> ChangeGroups { get; set; }
    }
}
