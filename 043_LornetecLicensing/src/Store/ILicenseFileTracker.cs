using System;

namespace Lornetec.Licensing.Store
{
    /// <summary>
    /// Tells a caching store whether the licence file may have changed since it was
    /// last read.
    /// </summary>
    internal interface ILicenseFileTracker : IDisposable
    {
        /// <summary>
        /// True when the file may have changed; a caller then reads it and calls MarkClean.
        /// </summary>
        bool IsDirty { get; }
        void MarkClean();
    }
}
