/*
 * Declares the COM enumerator over storage element STATSTG records, keeping raw HRESULTs for Next,
 * Skip and Reset.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;

namespace Lornetec.COM;

[ComImport]
[Guid("0000000D-0000-0000-C000-000000000046")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[SuppressUnmanagedCodeSecurity]
public interface IEnumSTATSTG {
    /// <summary>
    /// pceltFetched reports how many of the celt requested entries were written into rgVar.
    /// </summary>
    [PreserveSig]
    int Next([In] [MarshalAs(UnmanagedType.U4)] int                    celt,
             [Out] [MarshalAs(UnmanagedType.LPArray)]
             STATSTG[] rgVar, [MarshalAs(UnmanagedType.U4)] out int pceltFetched);

    [PreserveSig]
    int Skip([In] [MarshalAs(UnmanagedType.U4)] int celt);

    [PreserveSig]
    int Reset();

    /// <summary>
    /// Without PreserveSig, a failing HRESULT from Clone becomes a thrown exception.
    /// </summary>
    int Clone([MarshalAs(UnmanagedType.Interface)] out IEnumSTATSTG newEnum);
}
