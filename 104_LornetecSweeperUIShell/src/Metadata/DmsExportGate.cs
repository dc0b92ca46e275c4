using System;
using System.Threading;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

/// <summary>
/// Refuses a second document upload while one is still running.
///
/// <para>
/// <see cref="TryEnter"/> hands out at most one hold at a time; disposing the hold
/// releases the gate. <see cref="BusyMessage"/> is the text reported to a caller
/// that was refused.
/// </para>
/// </summary>
internal sealed class DmsExportGate
{
	internal const string BusyMessage =
		"A document upload is already in progress. Please finish it first.";

	private int _held;

	/// <summary>
	/// Claims the gate for the life of the returned hold, or returns
	/// <see langword="null"/> when an export is already running.
	/// </summary>
	public IDisposable? TryEnter()
	{
		// Only the caller that moves _held from 0 to 1 gets a hold; any concurrent or later caller
		// sees 1 and is refused until release.
		if (Interlocked.CompareExchange(ref _held, 1, 0) != 0)
			return null;
		return new Hold(this);
	}

	private sealed class Hold : IDisposable
	{
		private DmsExportGate? _gate;

		public Hold(DmsExportGate gate) => _gate = gate;

		public void Dispose()
		{
			// Swapping the gate reference out means a second Dispose does nothing, so it cannot
			// clear a hold another upload has since taken.
			var gate = Interlocked.Exchange(ref _gate, null);
			if (gate is not null)
				Interlocked.Exchange(ref gate._held, 0);
		}
	}
}
