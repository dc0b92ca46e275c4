using System;

namespace System.Runtime.CompilerServices
{
    // ReSharper disable once InconsistentNaming
    public sealed class SuppressIldasmAttribute : Attribute
    {

        /// <summary>
        /// Parameterless so the attribute is applied bare and carries no data.
        /// </summary>
        public SuppressIldasmAttribute()
        {
            //do nothing
        }
    }
}
