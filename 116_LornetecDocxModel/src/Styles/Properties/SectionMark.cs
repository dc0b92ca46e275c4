/*
 * Five ways a section starts: NextPage, NextColumn, Continuous, EvenPage, OddPage.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum SectionMark { NextPage, NextColumn, Continuous, EvenPage, OddPage }
}
