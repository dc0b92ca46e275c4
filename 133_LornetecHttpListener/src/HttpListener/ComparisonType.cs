/*
 * Comparison kinds; the zero default is Invalid rather than a real kind.
 */
namespace Lornetec.HttpListener.HttpListener
{
    public enum ComparisonType
    {
        Invalid = 0,
        ExplicitOldNew = 1,
        FileList = 2,
    }
}
