/*
 * Declares a source of Unit signals that begins at a start time and repeats at a fixed interval.
 */
using System;
using System.Reactive;

namespace Lornetec.Licensing.Desktop
{
    public interface IPeriodicSignalSource
    {
        IObservable<Unit> Signals(DateTimeOffset start, TimeSpan interval);
    }
}
