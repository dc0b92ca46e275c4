/*
 * Picks the tab layout used to show a comparison output.
 */
using Lornetec.CompareRunner;

namespace Lornetec.CompareTool.ComparisonDisplay
{
    public static class TabKinds
    {
        public static TabKind ForOutput(ComparisonOutput output)
        {
            switch (output)
            {
                case ComparisonOutput.Lornetec: return TabKind.SideBySide;
                case ComparisonOutput.DeparturesTable: return TabKind.CombinedTable;
                // Any other value, including an undefined number cast to ComparisonOutput, falls
                // through to the redline view.
                default: return TabKind.Redline;
            }
        }
    }
}
