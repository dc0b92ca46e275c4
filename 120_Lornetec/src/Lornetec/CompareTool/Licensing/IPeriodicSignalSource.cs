/*
 * Abstraction for a timer that emits a Unit signal at a start time and then repeatedly at a fixed
 * interval.
 */
using System;
using System.Reactive;

namespace Lornetec.CompareTool.Licensing;

public interface IPeriodicSignalSource
{
    IObservable<Unit> Signals(DateTimeOffset start, TimeSpan interval);
}
