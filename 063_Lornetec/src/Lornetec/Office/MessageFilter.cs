/*
 * Installs a COM message filter so that calls an out-of-process COM server rejects as busy are
 * retried instead of failing. Register and Revoke both call CoRegisterMessageFilter, which acts on
 * the calling thread, so they must run on the same thread.
 */
using System;

namespace Lornetec.Office;

/// <summary>
/// This message filter is needed to retry calls rejected by a busy COM server.
/// Solution taken from: http://www.codeproject.com/Articles/421927/Dealing-with-HRESULT-0x80010001-RPC-E-CALL-REJECTE
/// </summary>
public sealed class MessageFilter : IOleMessageFilter
{
    public static bool Register()
    {
        IOleMessageFilter outfilter;

        //http://blogs.msdn.com/b/oldnewthing/archive/2006/06/29/649514.aspx

        int result = NativeMethods.CoRegisterMessageFilter(
            lpMessageFilter: new MessageFilter(),
            lplpMessageFilter: out outfilter);

        return result == NativeMethods.S_OK;
    }

    public static bool Revoke()
    {
        IOleMessageFilter x;

        // Passing null unregisters the filter for this thread.
        int result = NativeMethods.CoRegisterMessageFilter(null, out x);

        return result == NativeMethods.S_OK;
    }

    NativeMethods.SERVERCALL IOleMessageFilter.HandleInComingCall
    (
        NativeMethods.CALLTYPE dwCallType,
        uint htaskCaller,
        uint dwTickCount,
        IntPtr lpInterfaceInfo
    )
    {
        return NativeMethods.SERVERCALL.ISHANDLED;
    }

    NativeMethods.PENDINGMSG IOleMessageFilter.MessagePending(
            uint htaskCallee,
            uint dwTickCount,
            NativeMethods.PENDINGTYPE dwPendingType)
    {
        return NativeMethods.PENDINGMSG.WAITDEFPROCESS;
    }

    int IOleMessageFilter.RetryRejectedCall(
            uint htaskCallee,
            uint dwTickCount,
            NativeMethods.SERVERCALL dwRejectType)
    {
        // Any return value from 0 to 99 makes COM retry at once, so busy rejections are retried
        // until the call is accepted; -1 cancels the call and the caller gets the rejection error.
        if (dwRejectType == NativeMethods.SERVERCALL.RETRYLATER)
        {
            return 99;
        }

        return -1;
    }
}
