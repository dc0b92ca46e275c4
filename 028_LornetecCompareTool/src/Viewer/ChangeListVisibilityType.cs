/*
 * Three choices for the change list: shown, hidden, or remembered between comparisons.
 */
namespace Lornetec.CompareTool.Viewer
{
    public enum ChangeListVisibilityType
    {
        Shown,
        Hidden,
        RememberBetweenComparisons
    }
}
