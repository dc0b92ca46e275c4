/*
 * Lets a string or byte array be converted to or from UTF-8 by extension call, each method passing
 * its argument unchanged to the matching IoTools method.
 */
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Utilities.NetStandard
{
    /// <summary>Extension forms of the UTF-8 conversions in <see cref="IoTools"/>.</summary>
    public static class StringEncodingExtensions
    {
        public static byte[] ToUtf8Bytes(this string text)
        {
            return IoTools.ToUtf8Bytes(text);
        }

        public static string FromUtf8Bytes(this byte[] bytes)
        {
            return IoTools.FromUtf8Bytes(bytes);
        }
    }
}
