using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.Utilities.NetStandard.Disposable;

namespace Lornetec.Utilities.NetStandard.Extensions
{
    public static class DisposableExtensions
    {
        /// <summary>
        ///     Adds current instance to collection of disposables.
        /// </summary>
        /// <param name="disposable">Instance to be added.</param>
        /// <param name="collection">Collection instance is added to.</param>
        /// <returns>Current instance.</returns>
        public static TDisposable WithCleanup<TDisposable, TCollection>(
            this TDisposable disposable, DisposableCollection<TCollection> collection)
            where TDisposable : TCollection
            where TCollection : IDisposable
        {
            // Returns the same instance so that registering it fits inside an assignment or
            // initialiser.
            collection.Add(disposable);
            return disposable;
        }

        /// <summary>
        ///     Adds current instance to collection of disposables.
        /// </summary>
        /// <param name="disposableTask">Task awaiting disposable instance to be added.</param>
        /// <param name="collection">Collection instance is added to.</param>
        /// <returns>Current instance.</returns>
        public static async Task<TDisposable> WithCleanup<TDisposable, TCollection>(
            this Task<TDisposable> disposableTask, DisposableCollection<TCollection> collection)
            where TDisposable : TCollection where TCollection : IDisposable
        {
            // If the task faults or is cancelled, the exception propagates here and nothing is
            // added to the collection.
            var disposable = await disposableTask;
            // NOTE:
            // Supplied disposable is added to collection after task is finished.
            // If cleanup happens while task is still awaiting, we will leave disposable
            // in the hands of <code>disposableTask</code> to run to completion and dispose
            // when ready.
            collection.Add(disposable);
            return disposable;
        }
        
        /// <summary>
        ///     Evaluates <code>selector</code> on <code>disposable</code>, disposing it afterwards.
        /// </summary>
        public static TResult UsingThis<TDisposable, TResult>(
            this TDisposable disposable,
            Func<TDisposable, TResult> selector) where TDisposable : IDisposable
        {
            // The instance is disposed even when the selector throws, so it must not be used after
            // this call. A null instance is passed to the selector and is not disposed.
            using (disposable)
            {
                return selector(disposable);
            }
        }

        /// <summary>
        ///     Calls <code>action</code> on <code>disposable</code>, disposing it afterwards.
        /// </summary>
        public static void UsingThis<TDisposable>(
            this TDisposable disposable,
            Action<TDisposable> action) where TDisposable : IDisposable
        {
            // Same disposal rule as the selector overload: dispose happens after the action,
            // including when it throws.
            using (disposable)
            {
                action(disposable);
            }
        }
        
        /// <summary>
        ///     For each disposable item in the provided enumerable, apply the provided selector.
        ///     Enumeration is deferred.
        /// </summary>
        /// <param name="disposableEnumerable">Enumerable of disposable items.</param>
        /// <param name="selector">The selector to use.</param>
        /// <returns>IEnumerable of selected results</returns>
        public static IEnumerable<TResult> UsingEach<TDisposable, TResult>(
            this IEnumerable<TDisposable> disposableEnumerable, 
            Func<TDisposable, TResult> selector)
            where TDisposable : IDisposable =>
            disposableEnumerable.Select(disposable =>
            {
                // Each item is disposed as soon as its own result is produced, during enumeration.
                // Results must not keep a reference to the item. Items never reached, for example
                // after First or Take, are never disposed.
                using (disposable)
                {
                    return selector(disposable);
                }
            });
    }
}
