/*
 * Two cell merge states: Continue an existing merge, or Restart one.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum CellMergeType
    {
        Continue, Restart
    }
}
