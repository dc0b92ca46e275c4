using System;
using System.Reactive;
using System.Reactive.Linq;
using Lornetec.CompareTool.Licensing;

namespace Lornetec.CompareTool
{
	public class PeriodicSignalSource : IPeriodicSignalSource
	{
		/// <summary>
		/// Returns a cold, hot start observable that signals at a fixed interval starting from a given time.
		/// </summary>
		/// <param name="start"> The time at which the first signal should be dispatched. </param>
		/// <param name="interval"> The interval between signals. </param>
		/// <returns> A signal to signal a subscribers repeatedly at a fixed cadence. </returns>
		public System.IObservable<System.Reactive.Unit> Signals(DateTimeOffset start, TimeSpan interval)
		{
			// Observable.Timer with an absolute start fires at that time, then every interval; if
			// the start is already past, the first signal fires at once. Each value is mapped to
			// Unit.
			return Observable.Timer(start, interval).Select(a => Unit.Default);
		}
	}
}
