// Stand-in for NullGuard.Fody's AllowNullAttribute (package not served): a marker only.
using System;

namespace NullGuard
{
    /// <summary>Marks a member that may hold null (read by the NullGuard weaver, which is not used here).</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class AllowNullAttribute : Attribute
    {
    }
}
