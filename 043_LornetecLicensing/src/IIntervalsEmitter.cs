/*
 * Declares a source of Unit signals parameterized by a start time and an interval.
 */
using System;
using System.Reactive.Linq;
using System.Reactive;
using System.Reactive.Subjects;

namespace Lornetec.Licensing
{
    public interface IIntervalsEmitter
    {
        IObservable<Unit> Signals(DateTimeOffset start, TimeSpan interval);
    }
}
