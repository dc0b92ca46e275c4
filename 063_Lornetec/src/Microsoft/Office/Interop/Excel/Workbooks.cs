using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel;

/// <summary>
/// Represents the collection of all <see cref="T:Microsoft.Office.Interop.Excel.Workbook" /> objects in Microsoft Excel.
/// </summary>
[ComImport]
[Guid("000208DB-0000-0000-C000-000000000046")]
[DefaultMember("_Default")]
[TypeIdentifier]
public interface Workbooks : IEnumerable
{
    /// <summary>
    /// dispid 118
    /// Returns a <see cref="T:System.Int32" /> representing the count of objects in the specified collection. Read-only.
    /// </summary>
    [DispId(118)]
    int Count
    {
        // This getter has no PreserveSig, so a failing COM result is raised as a managed exception
        // instead of being ignored.
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(118)]
        get;
    }
    /// <summary>
    /// dispid 1923
    /// Returns a <see cref="T:Microsoft.Office.Interop.Excel.Workbook" /> object that represents a new workbook.
    /// </summary>
    /// <returns>Returns an instance of <see cref="T:Microsoft.Office.Interop.Excel.Workbook" />.
    /// </returns>
    /// <param name="Filename">Required <see cref="T:System.String" />. The name of the file to open.</param>
    /// <param name="UpdateLinks">Optional <see cref="T:System.Object" />.
    /// <para>Specifies the way external references (links) in the file are updated. If this argument is omitted, the user is prompted to specify how links will be updated. If links can&apos;t be updated for any reason, you can supply the third argument (see below). If UpdateLinks is omitted and the macro is not being run from a Visual Basic code module, the user is not prompted.</para>
    /// <para>If this argument is set to 0, no external references are updated. If this argument is set to 1, external references to other applications are updated, but external references to documents are not updated. If this argument is set to 2, external references to documents are updated, but no external references to other applications are updated. If this argument is set to 3, external references to applications and documents are both updated. If this argument is set to 5, external references are updated from OLE, and DDE links are not.</para>
    ///</param>
    /// <param name="ReadOnly">Optional <see cref="T:System.Object" />.
    /// <para>True to open the file in read-only mode. The default is false.</para>
    ///</param>
    /// <param name="Format">Optional <see cref="T:System.Object" />.
    /// <para>Specifies the delimiter character, if the file is a text file. If this argument is omitted, the current delimiter is assumed. If Filename specifies a file of some other format, this argument is ignored.</para>
    /// <para>The following table lists the valid constants.</para>
    /// <para>Possible values: </para>
    /// <list type="bullet">
    /// <item>xlTextFormat         1 </item>
    /// <item>xlCSV                2 </item>
    /// <item>xlDIF                3 </item>
    /// <item>xlSYLK               4 </item>
    /// <item>xlCSVMac             9 </item>
    /// <item>xlTabDelimited       5 </item>
    /// <item>xlCSVMSDOS           21 </item>
    /// <item>xlCSVWindows         23 </item>
    /// <item>xlTextMac            19 </item>
    /// <item>xlTextMSDOS          20 </item>
    /// <item>xlTextPrinter        36 </item>
    /// <item>xlTextWindows        27 </item>
    /// </list></param>
    /// <param name="Password">Optional <see cref="T:System.Object" />.
    /// <para>A case-sensitive string that contains the password required to open the document if password protection has been enabled.</para>
    /// <para>If this argument is omitted and a password is required, the user is prompted for the password.</para>
    ///</param>
    /// <param name="WriteResPassword">Optional <see cref="T:System.Object" />.
    /// <para>A case-sensitive string containing the password required to save a modified document. If this argument is omitted and a write-access password is required, the user is prompted for the password.</para>
    /// <para>If the file was saved with the Read-Only Recommended option, the user is not prompted for a write-reservation password, and the IgnoreReadOnlyRecommended argument has no effect.</para>
    ///</param>
    /// <param name="IgnoreReadOnlyRecommended">Optional <see cref="T:System.Object" />.
    /// <para>True to disable the Read-Only Recommended message (if the Read-Only Recommended box is selected in the Save As dialog box).</para>
    ///</param>
    /// <param name="Origin">Optional <see cref="T:System.Object" />.
    /// <para>For text files, this argument indicates where it originated and can be one of the following constants: xlWindows, xlMacintosh, xlMSDOS. If this argument is omitted, the current operating system is assumed.</para>
    ///</param>
    /// <param name="Delimiter">Optional <see cref="T:System.Object" />.
    /// <para>If the file is a text file and is delimited, then this argument is a string that specifies the characters to be used as delimiters. If you use this argument, you should also use Format:=6 as an argument. If this argument is omitted, the current delimiter is assumed.</para>
    ///</param>
    /// <param name="Editable">Optional <see cref="T:System.Object" />.
    /// <para>True to open the file as an add-in. The default is false and the file is opened as a workbook. If the file is an add-in, it is always opened as hidden (so this argument is ignored when opening Excel 4.0 add-ins</para>
    ///</param>
    /// <param name="Notify">Optional <see cref="T:System.Object" />.
    /// <para>If Filename specifies a file that doesn&apos;t exist and Notify is True, the file is added to the file notification list and the Open method returns False. When the file is subsequently saved by another user, the user gets a file notification message and is given the option of opening the file as a read-write document or a read-only document.</para>
    /// <para>When the file becomes available, the <see cref="E:Microsoft.Office.Interop.Excel.AppEvents_Event.WorkbookOpen" /> event occurs.</para>
    /// <para>If the file doesn&apos;t exist and Notify is False (the default value), an error occurs.</para>
    ///</param>
    /// <param name="Converter">Optional <see cref="T:System.Object" />.
    /// <para>The index number of the first file converter to try when opening the file. The specified converter is tried first, then all other converters are tried. The indexing of the converters corresponds to the order they are displayed in the Files of type box in the Open dialog box.</para>
    /// <para>If you do not use this argument, Excel tries each file converter in sequence (but also tries the file&apos;s native format first) until the conversion succeeds.</para>
    ///</param>
    /// <param name="AddToMru">Optional <see cref="T:System.Object" />.
    /// <para>True to add this workbook to the list of recently used files.</para>
    ///</param>
    /// <param name="Local">Optional <see cref="T:System.Object" />.
    /// <para>True to save files against the language of Microsoft Excel (including control panel settings). False (default) to save files against the language of Visual Basic for Applications (VBA) (which might be the language of Excel or the language of Microsoft Windows).</para>
    ///</param>
    /// <param name="CorruptLoad">Optional <see cref="T:System.Object" />.
    /// <para>Optional. Can be one of the following XlCorruptLoad enumeration values:</para>
    /// <list type="bullet">
    /// <item>xlNormalLoad 0</item>
    /// <item>xlRepairFile 1</item>
    /// <item>xlExtractData 2</item>
    /// </list></param>
    /// <remarks>
    /// <para>The equivalent method in VBA is Open method.</para>
    /// <para>Version policy: It is best to declare an object as the type returned by this method. Doing that and using the property on objects of the returned type is the best way to ensure robust, version-safe code. If that is not possible, applications or solutions that run on .NET can dynamically access properties on objects returned by this method. This is especially beneficial when the property is dependent on a specific version of the object library or where the object to be accessed does not support early binding. Finally, Add-Ins and smart tags typically need to use late binding in .NET to avoid assembly loading issues.</para>
    /// </remarks>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1923)]
    [LCIDConversion(15)]
    
    [return: MarshalAs(UnmanagedType.Interface)]
    Workbook Open(
    [In][MarshalAs(UnmanagedType.BStr)] string Filename, 
    [In][Optional][MarshalAs(UnmanagedType.Struct)] object UpdateLinks, 
    [In][Optional][MarshalAs(UnmanagedType.Struct)] object ReadOnly, 
    [In][Optional][MarshalAs(UnmanagedType.Struct)] object Format, 
    [In][Optional][MarshalAs(UnmanagedType.Struct)] object Password, 
    [In][Optional][MarshalAs(UnmanagedType.Struct)] object WriteResPassword, 
    [In][Optional][MarshalAs(UnmanagedType.Struct)] object IgnoreReadOnlyRecommended, 
    [In][Optional][MarshalAs(UnmanagedType.Struct)] object Origin, 
    [In][Optional][MarshalAs(UnmanagedType.Struct)] object Delimiter, 
    [In][Optional][MarshalAs(UnmanagedType.Struct)] object Editable, 
    [In][Optional][MarshalAs(UnmanagedType.Struct)] object Notify, 
    [In][Optional][MarshalAs(UnmanagedType.Struct)] object Converter, 
    [In][Optional][MarshalAs(UnmanagedType.Struct)] object AddToMru, 
    [In][Optional][MarshalAs(UnmanagedType.Struct)] object Local, 
    [In][Optional][MarshalAs(UnmanagedType.Struct)] object CorruptLoad);
}
