/*
 * Emits Unit signals from an Rx timer that fires at the start time, or at once if that time has
 * passed, and then every interval.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace Lornetec.Licensing.Desktop
{
    public class PeriodicSignalSource : IPeriodicSignalSource
    {
        public IObservable<Unit> Signals(DateTimeOffset start, TimeSpan interval)
        {
            return Observable.Timer(start, interval)
                .Select(_ => Unit.Default);
        }
    }
}
