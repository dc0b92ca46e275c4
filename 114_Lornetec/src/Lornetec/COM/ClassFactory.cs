/*
 * Loads a native library by path, looks up its exported DllGetClassObject entry point and asks it
 * for the class object of a given class id, returning it as IClassFactory or null. Each loaded
 * library handle goes into one static tracker shared by every call, so libraries stay loaded until
 * that tracker is finalized. Every failure (load, export lookup, class object request) is logged
 * and yields null. For one specific class id combined with offfilt.dll, a failed request is
 * retried once with a second class id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.COM;

/// <summary>
///     Class factory methods.
/// </summary>
public static class ClassFactory {
    #region Nested types

    /// <summary>
    /// Matches the exported function's signature; the HRESULT comes back as an int, and the out
    /// object is marshalled as a COM interface.
    /// </summary>
    public delegate int DllGetClassObject(ref Guid classId, ref Guid interfaceId,
                                          [MarshalAs(UnmanagedType.Interface)] out object ppunk);

    #endregion

    private static readonly ILog Log;
    /// <summary>
    /// Each call to GetClassFactory adds another handle here, even for a library that is already
    /// loaded, so each successful LoadLibrary gets its own FreeLibrary later.
    /// </summary>
    private static readonly HandleTracker handleTracker;

    public static IClassFactory? GetClassFactory(string dllName, string filterPersistClass) {
        // Load dll
        var dllHandle = Externs.LoadLibrary(dllName);
        if (dllHandle == IntPtr.Zero) {
            Log.Error("dllHandle is NULL.");
            return null;
        }

        handleTracker.Track(dllHandle);

        // Get DllGetClassObject function pointer.
        var dllGetClassObject = (DllGetClassObject?)
                                GetDelegate(dllHandle, typeof(DllGetClassObject), "DllGetClassObject");
        if (dllGetClassObject == null) {
            Log.Error("dllGetClassObject is NULL.");
            return null;
        }

        // Caps the alternate class id at one attempt, so the loop runs at most twice.
        var retried = false;
        object classObject;
        while (true) {
            // Get the persist class object.
            var persistClassId = new Guid(filterPersistClass);

            var interfaceId = Constants.IClassFactoryGUID;

            var hResult = dllGetClassObject(ref persistClassId, ref interfaceId, out classObject);
            if (hResult == Constants.S_OK) {
                break;
            }

            // In some cases the Office filter registers to the wrong GUID for 'PersistClass'.
            if (filterPersistClass == "{5A98B233-3C59-4B31-944C-0E560D85E6C3}" &&
                dllName.EndsWithMatchingCase("offfilt.dll") && !retried) {
                filterPersistClass = "{f07f3920-7b8c-11cf-9be8-00aa004b9986}";
                retried            = true;
                continue;
            }

            Log.Error("Retry fail.");
            return null;
        }

        // Yields null if the returned object does not implement IClassFactory.
        return classObject as IClassFactory;
    }

    /// <summary>
    /// Returns null when the library has no export with that name.
    /// </summary>
    private static Delegate? GetDelegate(IntPtr dllHandle, Type t, string lpProcName) {
        var procPointer = Externs.GetProcAddress(dllHandle, lpProcName);
        if (procPointer != IntPtr.Zero) {
            return Marshal.GetDelegateForFunctionPointer(procPointer, t);
        }

        return null;
    }

    #region Nested type: HandleTracker

    /// <summary>
    ///     Keeps the loaded library handles and frees them when it is finalized.
    /// </summary>
    private sealed class HandleTracker {
        private readonly List<IntPtr> handles = new();

        public void Track(IntPtr dllHandle) {
            lock (handles) {
                handles.Add(dllHandle);
            }
        }

        /// <summary>
        /// Runs without taking the lock; any exception from FreeLibrary is logged at debug level
        /// and the loop continues to the next handle.
        /// </summary>
        ~HandleTracker() {
            foreach (var dllHandle in handles) {
                try {
                    Externs.FreeLibrary(dllHandle);
                } catch {
                    Log.DebugFormat("Couldn't free handle: {0}", dllHandle);
                }
            }
        }
    }

    #endregion

    static ClassFactory() {
        Log           = LogManager.GetLogger(typeof(ClassFactory));
        handleTracker = new HandleTracker(); // Needs to out-live ClassFactory objects.
    }
}
