using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Microsoft.Office.Interop.Excel;

/// <summary>
/// Represents a forecast sheet in Microsoft Excel.
/// </summary>
[ComImport]
[TypeIdentifier]
[Guid("00020903-0000-0000-C000-000000000046")]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
public interface ForecastSheet
{
    /// <summary>
    /// dispid 0
    ///
    /// </summary>
    [return: MarshalAs(UnmanagedType.BStr)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
    [DispId(0)]
    string get__Default();
}
