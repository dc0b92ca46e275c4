/*
 * Table layout is either Fixed or Autofit, with Fixed as zero.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum TableLayoutType { Fixed, Autofit }
}
