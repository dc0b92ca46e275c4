/*
 * Runs an asynchronous operation to completion for a synchronous caller. On the WPF UI thread it
 * pushes a nested DispatcherFrame so the message loop keeps running while the task is pending, and
 * a continuation posts the end of the frame; on other threads it simply blocks on the result.
 */
using System;
using System.Threading.Tasks;
using Lornetec.Dms.Imanage.Auth;

namespace Lornetec.Dms.Imanage.CefAuth
{
    public sealed class DispatcherImanageLoginUiPump : IImanageLoginUiPump
    {
        public T Run<T>(Func<Task<T>> op)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null || !dispatcher.CheckAccess())
            {
                return op().GetAwaiter().GetResult();
            }

            var frame = new System.Windows.Threading.DispatcherFrame();
            var task = op();
            task.ContinueWith(_ => dispatcher.BeginInvoke((Action)(() => frame.Continue = false)), TaskScheduler.Default);
            System.Windows.Threading.Dispatcher.PushFrame(frame);
            return task.GetAwaiter().GetResult();
        }
    }
}
