/*
 * Five separator choices: hyphen, period, colon, em dash, en dash.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum ChapterSep { Hyphen, Period, Colon, EmDash, EnDash }
}
