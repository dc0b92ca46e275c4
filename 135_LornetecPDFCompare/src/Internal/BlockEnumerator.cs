/*
 * Flattens a sequence of inner sequences into one stream of elements and tells the caller, through
 * an out flag, when a step moved into a new inner sequence. MoveNext fetches the next inner
 * sequence whenever none is open or the open one is used up, skips empty ones, and caches the
 * element that Current returns. The static Create helpers wrap either an enumerable or an existing
 * enumerator. Disposing releases both the open inner enumerator and the outer one.
 */
using System;
using System.Collections.Generic;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Disposable;

namespace Lornetec.PDF.Compare.Internal
{
    /// <summary>
    /// Exposes enumerators of Block from a nested enumerable of Block.
    /// This differs from IEnumerator in that we track when the underlying sub-enumerator changes (eg. NextPage)
    /// when the underlying container enumerator moves.
    /// </summary>
    public partial class BlockEnumerator<T> : DisposableBase
    {
        private readonly IEnumerator<IEnumerable<T>> _blockEnumerator;
        private IEnumerator<T> _pageE;
        /// <summary>
        /// Current throws while _atStart is set, before the first MoveNext, and once _isDone is set
        /// at the end; only MoveNext changes either flag.
        /// </summary>
        private bool _atStart;
        private bool _isDone;
        private T _current;

        public T Current
        {
            get
            {
                if (_atStart)
                    throw new InvalidOperationException("No current element exists. Enumeration has not been started.");
                if (_isDone)
                    throw new InvalidOperationException("No current element exists. Enumeration has been finished.");
                return _current;
            }
        }

        public BlockEnumerator(IEnumerator<IEnumerable<T>> blockEnumerator)
        {
            _atStart = true;
            _blockEnumerator = blockEnumerator;
            _pageE = null;
        }

        /// <summary>
        /// advancedToNextBlock is true if this call opened any new inner sequence, the first one
        /// included; e.g. with inner sequences [a], [], [b], the call that returns b reports true
        /// because it opened both [] and [b].
        /// </summary>
        public bool MoveNext(out bool advancedToNextBlock)
        {
            advancedToNextBlock = false;

            // Once finished, further calls return false without moving the outer enumerator again.
            if (_isDone)
                return false;

            _atStart = false;

            while (true)
            {
                if (_pageE == null)
                {
                    if (!_blockEnumerator.MoveNext())
                    {
                        _isDone = true;
                        return false;
                    }

                    Assert.That(_blockEnumerator.Current != null, "_blockEnumerator.Current != null");
                    _pageE = _blockEnumerator.Current.GetEnumerator();
                    advancedToNextBlock = true;
                }

                // An exhausted or empty inner sequence is dropped so the loop fetches the next
                // one; the loop ends only on an element or when the outer enumerator runs out.
                if (_pageE.MoveNext())
                    break;
                else
                    _pageE = null;
            }

            _current = _pageE.Current;
            return true;
        }

        protected override void PerformDispose(bool disposing)
        {
            if (disposing)
            {
                _pageE?.Dispose();
                _pageE = null;
                _blockEnumerator.Dispose();
            }
        }
    }

    public static class BlockEnumerator
    {
        public static BlockEnumerator<T> Create<T>(IEnumerable<IEnumerable<T>> blockEnumerable) =>
            new BlockEnumerator<T>(blockEnumerable.GetEnumerator());

        public static BlockEnumerator<T> Create<T>(IEnumerator<IEnumerable<T>> blockEnumerator) => 
            new BlockEnumerator<T>(blockEnumerator);
    }
}
