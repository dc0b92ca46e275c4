using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Lornetec.Utilities.NetStandard
{
    /// <summary>
    /// Base of an enumeration whose members are the public static readonly fields of the subclass,
    /// each named by the string it stands for (for example an XML attribute value). ToString gives
    /// that name, so a member can be written straight into XML.
    /// </summary>
    public abstract class StringEnumeration
    {
        protected StringEnumeration(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;

        /// <summary>
        /// Every member the subclass declares, in declaration order.
        /// </summary>
        public static IEnumerable<T> GetAll<T>() where T : StringEnumeration =>
            typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Where(f => f.FieldType == typeof(T))
                .Select(f => (T)f.GetValue(null));

        public static bool TryParse<T>(string name, bool ignoreCase, out T result) where T : StringEnumeration
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            result = GetAll<T>().FirstOrDefault(e => string.Equals(e.Name, name, comparison));
            return result != null;
        }

        /// <summary>
        /// Throws ArgumentException when no member has this name.
        /// </summary>
        public static T Parse<T>(string name, bool ignoreCase) where T : StringEnumeration =>
            TryParse(name, ignoreCase, out T result)
                ? result
                : throw new ArgumentException($"'{name}' is not a {typeof(T).Name}.", nameof(name));
    }
}
