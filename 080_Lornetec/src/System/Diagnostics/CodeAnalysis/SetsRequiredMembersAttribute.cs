using System.ComponentModel;

namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>Indicates that a constructor sets all required members for the containing type.</summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class SetsRequiredMembersAttribute : Attribute
        {
            /// <summary>Initializes a new instance of the <see cref="SetsRequiredMembersAttribute" /> class.</summary>
            public SetsRequiredMembersAttribute()
            {
            }
        }
}
