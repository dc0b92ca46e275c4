/*
 * When line numbering restarts: each page, each section, or never.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum LineNumberRestart { NewPage, NewSection, Continuous }
}
