using System;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// ILDASM uses <see cref="SuppressIldasmAttribute"/> as a signal to not display assembly details.
    /// </summary>
    public sealed class SuppressIldasmAttribute : Attribute { }
}
