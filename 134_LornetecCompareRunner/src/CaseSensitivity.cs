/*
 * Declares whether text comparison treats letter case as significant or ignores it.
 */
namespace Lornetec.CompareRunner;

public enum CaseSensitivity
{
    CaseSensitive = 0,
    IgnoreCase = 1,
}
