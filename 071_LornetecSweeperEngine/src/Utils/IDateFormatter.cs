
/*
 * Formats a date given as a string and returns the formatted text.
 */
namespace Lornetec.Sweeper.Engine.Utils
{
    internal interface IDateFormatter
    {
        string FormatDate(string value);
    }
}
