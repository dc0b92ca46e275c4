/*
 * Six text wrapping modes, running from Auto through None.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum Wrap { Auto, NotBeside, Around, Tight, Through, None }
}
