using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel;

/// <summary>
/// Represents a collection of Window objects.
/// </summary>
[ComImport]
[Guid("00020892-0000-0000-C000-000000000046")]
[TypeIdentifier]
[InterfaceType(ComInterfaceType.InterfaceIsDual)]
public interface Windows : IEnumerable
{
    /// <summary>
    /// dispid 118
    /// Returns a <see cref="T:System.Int32" /> value that represents the count of objects in the specified collection. Read-only.
    /// </summary>
    [DispId(118)]
    int Count
    {
        // No PreserveSig here, so a failing COM result becomes a managed exception.
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(118)]
        get;
    }

    /// <summary>
    /// dispid 0
    /// Returns a <see cref="T:Microsoft.Office.Interop.Excel.Window" /> object from the collection.
    /// </summary>
    /// <returns>Returns an instance of <see cref="T:Microsoft.Office.Interop.Excel.Window" />.
    /// </returns>
    /// <param name="Index">Required <see cref="T:System.Object" />.
    /// <para>The name or index number of the object.</para>
    ///</param>
    /// <remarks>
    /// <para>The equivalent method in VBA is Item method.</para>
    /// <para>Version policy: It is best to declare an object as the type returned by this method. Doing that and using the property on objects of the returned type is the best way to ensure robust, version-safe code. If that is not possible, applications or solutions that run on .NET can dynamically access properties on objects returned by this method. This is especially beneficial when the property is dependent on a specific version of the object library or where the object to be accessed does not support early binding. Finally, Add-Ins and smart tags typically need to use late binding in .NET to avoid assembly loading issues.</para>
    /// </remarks>
    [DispId(0)]
    [IndexerName("_Default")]
    Window this[
    [In][MarshalAs(UnmanagedType.Struct)] object Index]
    {
        // The index is marshalled as a VARIANT, so a number or a window name both work; whether
        // numbering starts at 1 is up to the application.
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        get;
    }
}
