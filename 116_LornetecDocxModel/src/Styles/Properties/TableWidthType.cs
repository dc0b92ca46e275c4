/*
 * Four kinds of table width: Auto, Nil, Pct or Dxa.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum TableWidthType { Auto, Nil, Pct, Dxa }
}
