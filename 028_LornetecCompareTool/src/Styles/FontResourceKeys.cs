/*
 * Resource key constant whose value is its own name, taken from nameof.
 */
namespace Lornetec.CompareTool.Styles
{
    public static class FontResourceKeys
    {
        public const string OpenSans = nameof( OpenSans );
    }
}
