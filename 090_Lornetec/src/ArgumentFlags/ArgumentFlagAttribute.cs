/*
 * Declares an internal parameter-only attribute that stores one boolean given at construction and
 * exposes it read-only through Enabled.
 */
#pragma warning disable recommended

using System;

namespace ArgumentFlags
{
    [AttributeUsage(
        AttributeTargets.Parameter,
        Inherited = false)]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class ArgumentFlagAttribute : Attribute
    {
        private readonly bool _parameterValue;

        public bool Enabled =>
            _parameterValue;

        /// <summary>
        /// The value cannot change once the attribute is created, since the field is readonly.
        /// </summary>
        public ArgumentFlagAttribute(bool parameterValue) =>
            _parameterValue = parameterValue;
    }
}
