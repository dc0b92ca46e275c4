/*
 * Five table justification values: Center, End, Left, Right, Start.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum TblJustificationValue { Center, End, Left, Right, Start }
}
