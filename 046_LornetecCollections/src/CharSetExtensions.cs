/*
 * Lets a char test membership in any read-only char set by forwarding to Contains.
 */
namespace Lornetec.Collections;


public static class CharSetExtensions
{
    public static bool IsAnyOf(this char c, IReadOnlyCharSet set) => set.Contains(c);
}
