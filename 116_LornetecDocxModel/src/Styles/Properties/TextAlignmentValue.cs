/*
 * Five alignment choices: Top, Center, Baseline, Bottom and Auto.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum TextAlignmentValue { Top, Center, Baseline, Bottom, Auto }
}
