/*
 * Adds an extension method that turns an enum value's name into culture-invariant lowercase text.
 */
using System;

namespace Lornetec.Utilities.NetStandard.Files
{
    public static class EnumExtensions
    {
        public static string ToLowerInvariantString(this Enum value)
        {
            return value.ToString().ToLowerInvariant();
        }
    }
}
