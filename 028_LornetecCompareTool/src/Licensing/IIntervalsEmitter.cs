/*
 * Emits signals from a start time at a fixed interval.
 */
using System;
using System.Reactive;

namespace Lornetec.CompareTool.Licensing
{
    public interface IIntervalsEmitter
    {
        IObservable<Unit> Signals(DateTimeOffset start, TimeSpan interval);
    }
}
