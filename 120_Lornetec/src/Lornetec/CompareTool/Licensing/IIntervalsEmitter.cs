/*
 * Declares a source of periodic signals starting at a given time.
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
