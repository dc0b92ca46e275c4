using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel;


/// <summary>
/// Represents an individual ProtectedViewWindow. This is a member of the _ProtectedViewWindows collection.
/// </summary>
[ComImport]
[Guid("000244CD-0000-0000-C000-000000000046")]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[TypeIdentifier]
[DefaultMember("_Default")]
public interface ProtectedViewWindow
{
    /// <summary>
    /// dispid 0
    ///
    /// </summary>
    [DispId(0)]
    string _Default
    {
        // PreserveSig together with InternalCall makes the runtime dispatch this accessor through
        // COM; the attribute set must stay as declared so calls keep reaching the same member.
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
    }

    /// <summary>
    /// dispid 752
    /// Returns a <see cref="T:Microsoft.Office.Interop.Excel.Workbook" /> object that represents the workbook associated with this ProtectedViewWindow.
    /// </summary>
    /// <remarks>
    /// <para>The equivalent method in VBA is Workbook property.</para>
    /// <para>Version policy: It is best to declare an object as the type returned by this method. Doing that and using the property on objects of the returned type is the best way to ensure robust, version-safe code. If that is not possible, applications or solutions that run on .NET can dynamically access properties on objects returned by this method. This is especially beneficial when the property is dependent on a specific version of the object library or where the object to be accessed does not support early binding. Finally, Add-Ins and smart tags typically need to use late binding in .NET to avoid assembly loading issues.</para>
    /// </remarks>
    [DispId(752)]
    Workbook Workbook
    {
        // The workbook comes back as a COM interface pointer; each access yields a runtime
        // callable wrapper that holds a reference until it is released or collected.
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(752)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get;
    }
}
