using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Lornetec.Office;

/// <summary>
///     <see href="http://msdn.microsoft.com/en-us/library/ms680685(v=vs.85).aspx">IOleMessageFilter interface</see>
///     <para>
///         Implemented by applications that need to control whether incoming COM calls are handled or rejected. It is
///         also used to automatically retry outgoing calls that are rejected.
///     </para>
/// </summary>
[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("00000016-0000-0000-C000-000000000046")]
internal interface IOleMessageFilter
{
    /// <summary>
    ///     <see href="http://msdn.microsoft.com/en-us/library/ms687905(v=vs.85).aspx">IOleMessageFilter.HandleInComingCall method</see>
    ///     <para>Providing the implementation of the HandleInComingCall method.</para>
    /// </summary>
    [return: MarshalAs(UnmanagedType.I4)]
    [PreserveSig]
    NativeMethods.SERVERCALL HandleInComingCall(
        [In] [MarshalAs(UnmanagedType.I4)] NativeMethods.CALLTYPE dwCallType,
        [In] uint htaskCaller,
        [In] uint dwTickCount,
        [In] nint lpInterfaceInfo);

    /// <summary>
    ///     <see href="http://msdn.microsoft.com/en-us/library/ms678450(v=vs.85).aspx">IOleMessageFilter.RetryRejectedCall method</see>
    ///     <para>Providing the implementation of the RetryRejectedCall. </para>
    /// </summary>
    [return: MarshalAs(UnmanagedType.I4)]
    [PreserveSig]
    int RetryRejectedCall(
        [In] uint htaskCallee,
        [In] uint dwTickCount,
        [In] [MarshalAs(UnmanagedType.I4)] NativeMethods.SERVERCALL dwRejectType);

    /// <summary>
    ///     <see href="http://msdn.microsoft.com/en-us/library/ms687219(v=vs.85).aspx">IOleMessageFilter.MessagePending method</see>
    ///     <para>
    ///         Providing the implementation of the MessagePending.Use it to suspend or interrupt tasks that require
    ///         greater processing time.
    ///     </para>
    /// </summary>
    [return: MarshalAs(UnmanagedType.I4)]
    [PreserveSig]
    NativeMethods.PENDINGMSG MessagePending(
        [In] uint htaskCallee,
        [In] uint dwTickCount,
        [In] [MarshalAs(UnmanagedType.I4)] NativeMethods.PENDINGTYPE dwPendingType);
}
