using System;

namespace Lornetec.Utilities.NetStandard
{
    public static class TypeExtensions
    {
        /// <summary>
        /// True for <c>Nullable&lt;TEnum&gt;</c> where TEnum is an enum; false for plain enums.
        /// </summary>
        public static bool IsNullableEnum(this Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            return underlying != null && underlying.IsEnum;
        }
    }
}
