/*
 * Declares the Win32 and COM entry points used to reach a running Office application: message
 * filter registration, lookup of running COM objects by ProgID, window search and window messages.
 * Externs declared with PreserveSig = false throw on a failing HRESULT, while the others return
 * their raw status for the caller to check. GetActiveObject(string) is the one managed wrapper,
 * and it chains two private externs.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Lornetec.Office;

[SuppressUnmanagedCodeSecurity]
internal static class NativeMethods
{
    #region Constants
    /// <summary>
    /// HRESULT success value that MessageFilter compares registration results against.
    /// </summary>
    internal const int S_OK = 0;

    internal const uint OBJID_NATIVEOM = 0xFFFFFFF0;
    internal const string IID_IDispatch = "00020400-0000-0000-C000-000000000046";

    internal const uint VK_ENTER = 0x0D;
    internal const uint WM_SETTEXT = 0x0C;
    internal const uint WM_CLOSE = 0x0010;
    internal const uint WM_KEYDOWN = 0x100;
    internal const uint WM_KEYUP = 0x101;
    #endregion Constants

    #region Delegates
    /// <summary>
    /// EnumChildWindows calls this once per child window, and returning false stops the
    /// enumeration. lParam is the reference given to EnumChildWindows, so a callback can hand a
    /// found handle back through it.
    /// </summary>
    internal delegate bool EnumChildCallback(IntPtr hWnd, ref IntPtr lParam);
    #endregion Delegates

    #region Enumerations
    internal enum PENDINGMSG : uint
    {
        /// <summary>Cancel the outgoing call.</summary>
        CANCELCALL = 0,
        /// <summary>Wait for the reply.</summary>
        WAITNOPROCESS = 1,
        /// <summary>Wait for the reply; however, dispatch Windows messages as they arrive.</summary>
        WAITDEFPROCESS = 2
    }
    #endregion Enumerations

    #region Methods
    [DllImport("ole32", EntryPoint = "CoRegisterMessageFilter")]
    internal static extern int CoRegisterMessageFilter(
            IOleMessageFilter lpMessageFilter,
            out IOleMessageFilter lplpMessageFilter);

    [DllImport("oleacc", EntryPoint = "AccessibleObjectFromWindow")]
    internal static extern int AccessibleObjectFromWindow(
        IntPtr hWnd,
        uint dwId,
        ref Guid riid,
        [In, Out, MarshalAs(UnmanagedType.IUnknown)] ref object ppvObject);

    [DllImport("user32", EntryPoint = "EnumChildWindows")]
    internal static extern bool EnumChildWindows(
            IntPtr hWndParent,
            EnumChildCallback lpEnumFunc,
            ref IntPtr lParam);

    [DllImport("ole32.dll", PreserveSig = false)]
    private static extern void CLSIDFromProgIDEx(
            [MarshalAs(UnmanagedType.LPWStr)] string p0,
            out Guid p1);

    /// <summary>
    /// Turns the ProgID into a CLSID, then looks that CLSID up among running objects and returns
    /// the instance; a failure in either step surfaces as an exception.
    /// </summary>
    internal static object GetActiveObject(string progId)
    {
        if (string.IsNullOrEmpty(progId))
        {
            // Null and empty both throw here, before any COM call is made.
            throw new ArgumentNullException("progId");
        }

        // http://support.microsoft.com/kb/238610

        Guid clsid;
        CLSIDFromProgIDEx(progId, out clsid);

        object unknown;
        // Resolves to the private Guid overload, whose reserved second argument must be zero.
        GetActiveObject(clsid, IntPtr.Zero, out unknown);
        return unknown;
    }

    [DllImport("oleaut32.dll", PreserveSig = false)]
    private static extern void GetActiveObject(
        [MarshalAs(UnmanagedType.LPStruct)] Guid p0,
        IntPtr p1,
        [MarshalAs(UnmanagedType.IUnknown)] out object p2);

    [DllImport("user32", EntryPoint = "FindWindowExW", SetLastError = true, CharSet = CharSet.Unicode)]
    internal static extern IntPtr FindWindowEx(
        IntPtr hWndParent,
        IntPtr hWndChildAfter,
        [MarshalAs(UnmanagedType.LPWStr)] string lpszClass,
        [MarshalAs(UnmanagedType.LPWStr)] string lpszWindow);

    /// <summary>
    /// Returns the number of characters copied into the builder, or zero on failure, with the error
    /// readable because SetLastError is set.
    /// </summary>
    [DllImport("user32", EntryPoint = "GetClassNameW", SetLastError = true, CharSet = CharSet.Unicode)]
    internal static extern int GetClassName(
            IntPtr hWnd,
            StringBuilder lpClassName,
            int nMaxCount);

    [DllImport("user32", EntryPoint = "GetForegroundWindow")]
    internal static extern IntPtr GetForegroundWindow();

    [DllImport("user32", EntryPoint = "GetWindowThreadProcessId", SetLastError = true)]
    internal static extern uint GetWindowThreadProcessId(
            IntPtr hWnd,
            out uint lpdwProcessId);

    /// <summary>
    /// Overload for string lParam values such as the WM_SETTEXT text; the string is marshalled as a
    /// UTF-16 pointer for the length of the call.
    /// </summary>
    [DllImport("user32", EntryPoint = "SendMessageW", SetLastError = true, CharSet = CharSet.Unicode)]
    internal static extern IntPtr SendMessage(
            IntPtr hWnd,
            uint Msg,
            uint wParam,
            [MarshalAs(UnmanagedType.LPWStr)] string lParam);

    /// <summary>
    /// Same SendMessageW entry point with an integer lParam; the type of the lParam argument picks
    /// the overload.
    /// </summary>
    [DllImport("user32", EntryPoint = "SendMessageW", SetLastError = true)]
    internal static extern IntPtr SendMessage(
        IntPtr hWnd,
        uint msg,
        uint wParam,
        int lParam);

    internal enum CALLTYPE : uint
    {
        TOPLEVEL = 1,
        NESTED = 2,
        ASYNC = 3,
        TOPLEVEL_CALLPENDING = 4,
        ASYNC_CALLPENDING = 5
    }

    internal enum PENDINGTYPE : uint
    {
        /// <summary>The pending call is a toplevel call.</summary>
        TOPLEVEL = 1,
        /// <summary>The pending call is a nested call.</summary>
        NESTED = 2
    }

    internal enum SERVERCALL : uint
    {
        /// <summary>The call is valid and can be handled.</summary>
        ISHANDLED = 0,
        /// <summary>The call should be rejected.</summary>
        REJECTED = 1,
        /// <summary>The call should be retried later.</summary>
        RETRYLATER = 2
    }
    #endregion Methods
}
