/*
 * Declares an internal attribute that carries one string, returned by Label, and can be applied to
 * a parameter, property or return value.
 */
#pragma warning disable recommended

using System;

namespace Labels
{
    /// <summary>
    /// AllowMultiple lets one target hold several labels.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [AttributeUsage(
        AttributeTargets.Parameter |
        AttributeTargets.Property |
        AttributeTargets.ReturnValue,
        AllowMultiple = true,
        Inherited = false)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class LabelAttribute : Attribute
    {
        private readonly string _memberName;

        public string Label =>
            _memberName;

        public LabelAttribute(string memberName) =>
            _memberName = memberName;
    }
}
