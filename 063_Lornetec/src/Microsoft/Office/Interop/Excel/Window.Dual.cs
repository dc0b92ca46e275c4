using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel;

/// <summary>
/// Represents a window.
/// </summary>
[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsDual)]
[Guid("00020893-0000-0000-C000-000000000046")]
[TypeIdentifier]
public interface Window
{

    /// <summary>
    /// dispid 558
    /// Returns or sets a <see cref="T:System.Boolean" /> value that represents whether the window is visible.
    /// </summary>
    [DispId(558)]
    bool Visible
    {
        // Shares DISPID 558 with the other window declaration and with Application.Visible.
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(558)]
        get;
        // Passed in only; the same member is written whichever of the two Window declarations is
        // used.
        [param: In]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(558)]
        set;
    }

    /// <summary>
    /// dispid 148
    /// Returns an <see cref="T:Microsoft.Office.Interop.Excel.Application" /> object that represents the Microsoft Excel application.
    /// </summary>
    /// <remarks>
    /// <para>The equivalent method in VBA is Application property.</para>
    /// <para>Version policy: It is best to declare an object as the type returned by this method. Doing that and using the property on objects of the returned type is the best way to ensure robust, version-safe code. If that is not possible, applications or solutions that run on .NET can dynamically access properties on objects returned by this method. This is especially beneficial when the property is dependent on a specific version of the object library or where the object to be accessed does not support early binding. Finally, Add-Ins and smart tags typically need to use late binding in .NET to avoid assembly loading issues.</para>
    /// </remarks>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    [DispId(148)]
    Application get_Application();
}
