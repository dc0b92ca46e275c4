/*
 * Declares an internal attribute, repeatable on methods and properties, that pairs a boolean
 * exposed as Exclusive with a list of member names exposed as Members.
 */
#pragma warning disable recommended

using System;

namespace MemberSelection
{
    [System.Diagnostics.DebuggerNonUserCode]
    [AttributeUsage(
        AttributeTargets.Method |
        AttributeTargets.Property,
        Inherited = false,
        AllowMultiple = true)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class MemberSelectionAttribute : Attribute
    {
        private readonly bool _when;
        private readonly string[] _members;

        public bool Exclusive =>
            _when;

        public string[] Members =>
            _members;

        /// <summary>
        /// The single-member overload wraps the name in a one-element array, like the params form.
        /// </summary>
        public MemberSelectionAttribute(bool when, string member) =>
            (_when, _members) = (when, new[] { member });

        public MemberSelectionAttribute(bool when, params string[] members) =>
            (_when, _members) = (when, members);
    }
}
