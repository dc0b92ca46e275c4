/*
 * Whether tables may overlap: Never or Overlap.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum TableOverlap { Never, Overlap }
}
