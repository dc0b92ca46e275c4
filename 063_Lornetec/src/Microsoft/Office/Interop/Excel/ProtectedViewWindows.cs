using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel;
/// <summary>
/// A collection of all the ProtectedViewWindow objects associated with the application.
/// </summary>

[ComImport]
[Guid("000244CC-0000-0000-C000-000000000046")]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[TypeIdentifier]
[DefaultMember("_Default")]
public interface ProtectedViewWindows : IEnumerable
{

    /// <summary>
    /// dispid 118
    /// Returns a <see cref="T:System.Int32" /> representing the number of ProtectedViewWindow objects in the collection.
    /// </summary>
    [DispId(118)]
    int Count
    {
        // DISPID 118 is the count member that every collection interface in these declarations
        // shares.
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(118)]
        get;
    }
}
