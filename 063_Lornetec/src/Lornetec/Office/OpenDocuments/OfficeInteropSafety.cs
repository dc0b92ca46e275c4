/*
 * Guards Office COM access: Read runs a property getter and, on the COM, cast, invalid-object or
 * null-reference exceptions that a closed or half-built Office object can raise, logs at debug
 * level, marks the run incomplete and returns the fallback. Release walks the COM objects gathered
 * during a run and releases each one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using log4net;

namespace Lornetec.Office.OpenDocuments
{
    internal static class OfficeInteropSafety
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(OfficeInteropSafety));

        /// <summary>
        /// Each thread has its own copy, so a probe thread must clear it before its run and read it
        /// afterwards on that same thread.
        /// </summary>
        [ThreadStatic]
        internal static bool Incomplete;

        /// <summary>
        /// The compiler fills operation with the source text of the read lambda, so the log names
        /// the property that failed.
        /// </summary>
        internal static T Read<T>(Func<T> read, T fallback = default,
            [CallerArgumentExpression("read")] string operation = null)
        {
            try
            {
                return read();
            }
            catch (Exception ex) when (
                ex is COMException or InvalidCastException or InvalidComObjectException or NullReferenceException)
            {
                Incomplete = true;
                Log.Debug($"Office property unavailable: {operation}", ex);
                return fallback;
            }
        }

        internal static void Release(IEnumerable<object> comObjects)
        {
            foreach (var comObject in comObjects)
            {
                // Nulls and plain .NET objects are skipped, which lets callers pass a mixed list.
                if (comObject == null || !Marshal.IsComObject(comObject))
                {
                    continue;
                }

                // Release errors are swallowed so one bad object does not stop the others from
                // being released.
                try
                {
                    Marshal.ReleaseComObject(comObject);
                }
                catch (ArgumentException)
                {
                }
                catch (COMException)
                {
                }
            }
        }
    }
}
