/*
 * Adds a continuation to a response task. It calls onError with the task's exception or onSuccess
 * with its result, and calls neither when the task was cancelled.
 */
using System;
using System.Threading.Tasks;
using Lornetec.DesktopCommunicationUtils.Messages;

namespace Lornetec.CompareTool.ComparisonDisplay;

internal static class TaskExtensions
{
    public static Task ContinueWithResponse<T>(
        this Task<T> task,
        Action<T> onSuccess,
        Action<Exception> onError)
        where T : ResponseBase
    {
        // The callbacks run on the default scheduler, not on the caller's thread.
        return task.ContinueWith(t =>
        {
            if (t.IsCanceled)
            {
                return;
            } 
            
            if (t.Exception != null)
            {
                onError(t.Exception);
            }
            else
            {
                T result = t.Result;
                onSuccess(result);
            }
        }, TaskScheduler.Default);
    }
}
