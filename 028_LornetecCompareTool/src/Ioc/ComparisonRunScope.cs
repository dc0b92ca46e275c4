using System;
using System.Threading;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard.Disposable;

namespace Lornetec.CompareTool.Ioc;

/// <summary>
/// The lifetime of one comparison run: the <see cref="IocContainer"/> its
/// registrations live in and the <see cref="CancellationTokenSource"/> that cancels
/// the run, owned as a unit. The container child scope and the cancellation are
/// created together and disposed together exactly once when the last holder is done.
/// </summary>
/// <remarks>
/// Several phases of one run can share it through <see cref="Share"/>; the run ends,
/// the scope and its container release, only when every phase has released its hold.
/// </remarks>
public sealed class ComparisonRunScope : IDisposable
{
	private readonly IocContainer scope;
	private readonly CancellationTokenSource cancellation;
	private readonly CancellationToken token;
	/// <summary>
	/// Starts at 1 for the creating owner. Zero means the run has ended and Share stops adding
	/// holders.
	/// </summary>
	private int holders = 1;
	/// <summary>
	/// Set once by the owner's Dispose so a repeated Dispose cannot release the owner's hold twice.
	/// </summary>
	private int disposeClaimed;
	/// <summary>
	/// Guards the final teardown so scope and cancellation are disposed only once.
	/// </summary>
	private int released;

	public ComparisonRunScope(IocContainer scope, CancellationTokenSource cancellation)
	{
		ArgumentNullException.ThrowIfNull(cancellation);
		this.scope = scope;
		this.cancellation = cancellation;
		token = cancellation.Token;
	}

	/// <summary>
	/// Starts a run scope: a child scope of <paramref name="container"/>'s root with
	/// comparison scope registrations, paired with a fresh cancellation source.
	/// </summary>
	public static ComparisonRunScope StartRooted(IocContainer container, params BaseIocModule[] modules)
	{
		ArgumentNullException.ThrowIfNull(container);
		return new ComparisonRunScope(container.Root.StartChildScope(modules), new CancellationTokenSource());
	}

	public IocContainer Scope => scope;
	public CancellationToken Token => token;

	/// <summary>True while another holder still keeps the run alive.</summary>
	public bool IsShared => Volatile.Read(ref holders) > 1;

	public bool IsDisposed => Volatile.Read(ref released) != 0;

	/// <summary>
	/// Adds a holder on behalf of another phase of the same run. The returned hold
	/// releases that phase's claim; the run ends when the last hold is released. Once
	/// the run has ended the hold is inert and the run is never resurrected.
	/// </summary>
	public IDisposable Share()
	{
		// The count is only raised while it is nonzero. A compare-and-swap loop is used so a run
		// that has reached zero is never revived.
		int count = Volatile.Read(ref holders);
		while (count != 0)
		{
			int swapped = Interlocked.CompareExchange(ref holders, count + 1, count);
			if (swapped == count)
				return new Hold(this);
			count = swapped;
		}
		// Returned after the run has ended; disposing this hold does nothing.
		return new Hold(null);
	}

	/// <summary>
	/// Signals cancellation. A run still shared keeps its token uncancelled, as does
	/// a run whose owner has already disposed it.
	/// </summary>
	public void Cancel()
	{
		// While other phases still hold the run, or after the owner has disposed it, Cancel does
		// nothing.
		if (Volatile.Read(ref disposeClaimed) != 0 || IsShared)
			return;

		try
		{
			cancellation.Cancel();
		}
		catch (ObjectDisposedException)
		{
			// The run may already have been disposed by another holder.
		}
	}

	/// <summary>Releases the holder's claim; the last holder ends the run.</summary>
	public void Dispose()
	{
		if (Interlocked.Exchange(ref disposeClaimed, 1) != 0)
			return;

		Release();
	}

	private void Release()
	{
		// Only the call that brings the count to zero goes on to tear the run down.
		if (Interlocked.Decrement(ref holders) != 0)
			return;

		if (Interlocked.Exchange(ref released, 1) != 0)
			return;

		try
		{
			// Cancel runs before disposal so work observing the token stops before the container
			// goes away.
			cancellation.Cancel();
		}
		catch (ObjectDisposedException)
		{
			// Disposed already through another path.
		}
        scope.Dispose();
		cancellation.Dispose();
	}

	private sealed class Hold : IDisposable
	{
		private ComparisonRunScope? owner;

		public Hold(ComparisonRunScope? owner)
		{
			this.owner = owner;
		}

		public void Dispose()
		{
			// Exchange makes disposing one hold twice release only once.
			var held = Interlocked.Exchange(ref owner, null);
			held?.Release();
		}
	}
}
