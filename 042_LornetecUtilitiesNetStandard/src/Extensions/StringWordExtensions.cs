namespace Lornetec.Utilities.NetStandard.Extensions;

public static class StringWordExtensions
{
    /// <summary>
    /// The number of runs of non-whitespace characters, so " a  b\tc " gives 3 and "" gives 0.
    /// </summary>
    public static int CountWords(this string text) =>
        text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
}
