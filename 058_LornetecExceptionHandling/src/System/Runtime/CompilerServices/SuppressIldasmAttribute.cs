/*
 * Declares an empty, sealed marker attribute that carries no data.
 */
using System;
using System.Net.Security;

namespace System.Runtime.CompilerServices
{
    public sealed class SuppressIldasmAttribute : Attribute
    {
        /// <summary>
        /// It takes no parameters, so the attribute is applied bare.
        /// </summary>
        public SuppressIldasmAttribute()
        {
        }
    }
}
