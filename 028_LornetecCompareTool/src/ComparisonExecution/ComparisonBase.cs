/*
 * Wraps one comparison run so it executes at most once and reports its progress as a stream of
 * steps. Start caches the task built by RunComparison, so every caller awaits the same run.
 * Subclasses implement PerformCompare and call NotifyStart as each task begins. The ReplaySubject
 * replays every step to late subscribers and is closed when the run ends, whether it succeeds, is
 * cancelled or fails. Dispose releases the subject.
 */
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

namespace Lornetec.CompareTool.ComparisonExecution
{
    public abstract class ComparisonBase<T> : IComparison, IDisposable where T : IComparisonResult
    {
        private readonly ReplaySubject<ComparisonStep> _updates;
        private Task<T> _comparison;

        protected ComparisonBase(PreprocessedComparisonContext context)
        {
            _updates = new ReplaySubject<ComparisonStep>();
            Context = context;
        }

        public PreprocessedComparisonContext Context { get; }

        public IObservable<ComparisonStep> Updates => _updates;

        public Task<T> Start()
        {
            // The first call starts the run; later calls return the same task, even if it has
            // already failed or been cancelled.
            return _comparison ?? (_comparison = RunComparison());
        }

        /// <summary>
        /// Lets callers holding only IComparison await the typed run and get its result as
        /// IComparisonResult.
        /// </summary>
        async Task<IComparisonResult> IComparison.Start()
        {
            return await Start().ConfigureAwait(false);
        }

        protected abstract Task<T> PerformCompare();

        private async Task<T> RunComparison()
        {
            try
            {
                var result = await PerformCompare().ConfigureAwait(false);
                _updates.OnCompleted();
                return result;
            }
            catch (OperationCanceledException)
            {
                // Cancellation completes the stream instead of faulting it, so subscribers see a
                // normal end; both catch blocks rethrow so the awaiting caller still sees the
                // exception.
                _updates.OnCompleted();
                throw;
            }
            catch (Exception e)
            {
                _updates.OnError(e);
                throw;
            }
        }

        protected void NotifyStart(IComparisonTask task)
        {
            _updates.OnNext(task.Name);
        }

        public void Dispose()
        {
            _updates.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
