using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using File = Microsoft.Office.Interop.Excel.File;


namespace Microsoft.Office.Interop.Excel;

/// <summary>
/// Represents Microsoft Excel. Contains global application settings and options, and methods that return top-level objects such as Range.
/// </summary>
[ComImport]
[TypeIdentifier]
[InterfaceType(ComInterfaceType.InterfaceIsDual)]
[Guid("000208D5-0000-0000-C000-000000000046")]
public interface Application
{
    /// <summary>
    /// dispid 1571
    /// Sets to True to disable animation help.
    ///
    /// True to disable animation help.
    ///
    /// </summary>
    [DispId(1571)]
    bool ShowStartupDialog
    {
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(1571)]
        get;
        [param: In]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(1571)]
        set;
    }

    /// <summary>
    /// dispid 918
    /// Returns or sets a <see cref="T:Microsoft.Office.Interop.Excel.ProtectedViewWindows" /> object that represents the collection of protected view windows for the Microsoft Excel application.
    /// </summary>
    /// <remarks>
    /// <para>The equivalent method in VBA is ProtectedViewWindows property.</para>
    /// <para>Version policy: It is best to declare an object as the type returned by this method. Doing that and using the property on objects of the returned type is the best way to ensure robust, version-safe code. If that is not possible, applications or solutions that run on .NET can dynamically access properties on objects returned by this method. This is especially beneficial when the property is dependent on a specific version of the object library or where the object to be accessed does not support early binding. Finally, Add-Ins and smart tags typically need to use late binding in .NET to avoid assembly loading issues.</para>
    /// </remarks>
    [DispId(918)]
    ProtectedViewWindows ProtectedViewWindows
    {
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(918)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get;
    }

    /// <summary>
    /// dispid 558
    /// Returns or sets a <see cref="T:System.Boolean" /> value that represents whether Microsoft Excel is visible.
    /// </summary>
    [DispId(558)]
    bool Visible
    {
        // Shares DISPID 558 with the window's Visible, which is a separate member on a separate
        // interface.
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(558)]
        get;
        // Passed in only; setting this to false hides the application's windows.
        [param: In]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(558)]
        set;
    }

    /// <summary>
    /// dispid 489
    /// Returns a <see cref="T:Microsoft.Office.Interop.Excel.Workbooks" /> object that represents the Microsoft Excel workbooks.
    /// </summary>
    /// <remarks>
    /// <para>The equivalent method in VBA is Workbooks property.</para>
    /// <para>Version policy: It is best to declare an object as the type returned by this method. Doing that and using the property on objects of the returned type is the best way to ensure robust, version-safe code. If that is not possible, applications or solutions that run on .NET can dynamically access properties on objects returned by this method. This is especially beneficial when the property is dependent on a specific version of the object library or where the object to be accessed does not support early binding. Finally, Add-Ins and smart tags typically need to use late binding in .NET to avoid assembly loading issues.</para>
    /// </remarks>
    [DispId(489)]
    Workbooks Workbooks
    {
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(489)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get;
    }

    /// <summary>
    /// dispid 557
    /// Returns or sets a <see cref="T:System.Boolean" /> value that represents whether Microsoft Excel displays alerts and messages while a macro is running.
    /// </summary>
    [DispId(557)]
    bool DisplayAlerts
    {

        // DISPID 557; the setter is declared as in-only, like the other boolean properties here.
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(557)]
        get;
        // Turning alerts off suppresses prompts that would otherwise block an automation call
        // until someone answers.
        [param: In]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(557)]
        set;
    }

    /// <summary>
    /// dispid 181
    /// Returns or sets an <see cref="T:Microsoft.Office.Core.MsoAutomationSecurity" /> value that represents the security mode that Microsoft Excel uses when opening an external file through Automation.
    /// </summary>
    /// <remarks>
    /// <para>The equivalent method in VBA is AutomationSecurity property.</para>
    /// </remarks>
    [DispId(181)]
    MsoAutomationSecurity AutomationSecurity
    {

        // The MsoAutomationSecurity values 1 to 3 are the only members declared for this property.
        [DispId(181)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        get;
        // Takes effect for files opened after the set; it does not change workbooks that are
        // already open.
        [param: In]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(181)]
        set;
    }

    // Members read and set by Lornetec.Office.Excel (settings for a hidden automation instance,
    // the open workbooks and the owning window); declared as the Excel object model names them.

    /// <summary>Whether Excel asks before overwriting non-blank cells during a drag-and-drop edit.</summary>
    bool AlertBeforeOverwriting { get; set; }

    /// <summary>Whether events (and so workbook macros) fire.</summary>
    bool EnableEvents { get; set; }

    /// <summary>True when this instance only hosts Protected View windows.</summary>
    bool IsSandboxed { get; }

    /// <summary>The top-level window handle of the Excel instance.</summary>
    int Hwnd { get; }

    /// <summary>The Excel version number, for example "16.0".</summary>
    string Version { get; }

    /// <summary>The workbook in the active window; null when there is none.</summary>
    Workbook ActiveWorkbook { get; }

    /// <summary>The active Protected View window; null when there is none.</summary>
    ProtectedViewWindow ActiveProtectedViewWindow { get; }

    /// <summary>Quits Excel.</summary>
    void Quit();
}
