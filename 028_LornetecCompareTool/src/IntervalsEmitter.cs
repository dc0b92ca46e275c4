/*
 * Emits bare Unit signals: the first at the given start time (at once if it has passed), then one
 * after each interval.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Lornetec.CompareTool.Licensing;

namespace Lornetec.CompareTool
{
    public class IntervalsEmitter : IIntervalsEmitter
    {
        public IObservable<Unit> Signals(DateTimeOffset start, TimeSpan interval)
        {
            return Observable.Timer(
                start,
                interval)
                .Select(_ => Unit.Default);
        }
    }
}
