/*
 * Three drop cap modes: None, Drop or Margin.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum DropCap { None, Drop, Margin }
}
