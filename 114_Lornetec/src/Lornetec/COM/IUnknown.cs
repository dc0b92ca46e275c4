using System;
using System.Runtime.InteropServices;

namespace Lornetec.COM;

/// <summary>
/// Member order matches the native vtable: QueryInterface, AddRef, Release.
/// </summary>
[ComImport]
[Guid("00000000-0000-0000-C000-000000000046")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IUnknown {
    /// <summary>
    ///     Returns pointers to the interfaces supported by this object. When an object’s methods and properties are exposed
    ///     using multiple interfaces, this method lets you navigate through the set of exposed interfaces.
    /// </summary>
    /// <param name="riid">
    ///     The interface identifier (IID) of the interface being queried for.
    /// </param>
    /// <param name="pVoid">pointer to interface instance</param>
    /// <returns>S_OK if the interface is supported, E_NOINTERFACE otherwise.</returns>
    [PreserveSig]
    nint QueryInterface(ref Guid riid, out nint pVoid);

    /// <summary>
    ///     Increments the reference count for an object reference and enables applications to begin reusing specified
    ///     interfaces returned from QueryInterface. You must call AddRef when you duplicate an interface pointer.
    ///     For more information, see Calling AddRef and QueryInterface.
    /// </summary>
    /// <returns>The current reference count.</returns>
    [PreserveSig]
    nint AddRef();

    /// <summary>
    ///     Decrements a reference count for an object and frees the interface when the reference count reaches zero. An
    ///     object removes itself from memory when the reference count is zero; an object should free any other resources used
    ///     during its lifetime by cleaning up the reference in its destructor. If
    ///     AddRef is called elsewhere, increasing the reference count, you must call Release to decrement the reference count.
    /// </summary>
    /// <returns>The new reference count.</returns>
    [PreserveSig]
    nint Release();
}
