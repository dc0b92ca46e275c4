/*
 * Declares an internal attribute, repeatable on methods and properties, that holds a list of
 * member name strings exposed through Names.
 */
#pragma warning disable recommended

using System;

namespace MemberNaming
{
    [AttributeUsage(
        AttributeTargets.Method |
        AttributeTargets.Property,
        Inherited = false,
        AllowMultiple = true)]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class MemberNamesAttribute : Attribute
    {
        private readonly string[] _memberNames;

        public string[] Names =>
            _memberNames;

        /// <summary>
        /// Wraps the single name in a one-element array, matching the params form.
        /// </summary>
        public MemberNamesAttribute(string memberName) =>
            _memberNames = new[] { memberName };

        public MemberNamesAttribute(params string[] memberNames) =>
            _memberNames = memberNames;
    }
}
