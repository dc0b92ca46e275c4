/*
 * Declares IDispatch by hand with PreserveSig on every method, so callers get the raw HRESULT as a
 * uint instead of an exception. GetIDsOfNames is used to test whether a name exists.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Lornetec.COM;

[ComImport]
[Guid("00020400-0000-0000-C000-000000000046")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IDispatch {
    [PreserveSig]
    uint GetTypeInfoCount(out uint count);

    [PreserveSig]
    uint GetTypeInfo([In] [MarshalAs(UnmanagedType.U4)] uint iTInfo,
                     [In] [MarshalAs(UnmanagedType.U4)] uint lcid, out ITypeInfo typeInfo);

    /// <summary>
    /// The method fills rgDispId with one id per name for cNames names, so that array needs at
    /// least cNames entries.
    /// </summary>
    [PreserveSig]
    uint GetIDsOfNames([In] ref Guid riid,
                       [In] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)]
                       string[] rgsNames,
                       [In] uint cNames, [In] uint lcid, [Out] [MarshalAs(UnmanagedType.LPArray)]
                       int[] rgDispId);

    [PreserveSig]
    uint Invoke([In] int dispIdMember, [In] ref Guid riid, [In] uint lcid, [In] ushort wFlags,
                [In] [Out] ref DISPPARAMS pDispParams, out object pVarResult, out EXCEPINFO pExcepInfo,
                [Out] IntPtr[] pArgErr);
}
