/*
 * Numbering restart scope: Continuous, EachSect or EachPage.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum NumberingRestartType { Continuous, EachSect, EachPage }
}
