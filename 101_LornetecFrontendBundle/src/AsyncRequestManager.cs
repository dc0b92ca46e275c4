/*
 * Turns a fire-and-forget send into an awaitable call. Each request gets a fresh numeric id, and
 * its TaskCompletionSource is stored under that id. The send delegate is then called, and the
 * caller waits until OnRequestCompleted delivers the result for that id.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.FrontendBundle
{
    public class AsyncRequestManager
    {
        readonly ConcurrentDictionary<string, TaskCompletionSource<List<object>>> _requests;
        int _counter;

        public AsyncRequestManager(System.Action<string, string> requestDelegate)
        {
            _requests = new ConcurrentDictionary<string, TaskCompletionSource<List<object>>>();

            RequestDelegate = requestDelegate;
        }

        string NextStringId()
        {
            // Interlocked keeps ids unique across threads: the first request gets "1" and the next
            // gets "2".
            return Interlocked.Increment(ref _counter).ToString();
        }

        readonly System.Action<string, string> RequestDelegate;

        public void OnRequestCompleted(string requestId, List<object> result)
        {
            // TryRemove makes each completion count only once, and unknown or repeated ids are
            // ignored.
            if (_requests.TryRemove(requestId, out TaskCompletionSource<List<object>> task))
            {
                task.SetResult(result);
            }
        }
        
        public async Task<List<object>> SubmitRequestAndWaitAsync(string value)
        {
            var requestId = NextStringId();
            var task = new TaskCompletionSource<List<object>>();

            _requests[requestId] = task;

            RequestDelegate(requestId, value);

            return await task.Task;
        }
    }
}
