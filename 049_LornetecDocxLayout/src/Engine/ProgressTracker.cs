using System;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Tracks layout progress and publishes throttled <see cref="LayoutProgress"/> readings to a sink.
/// </summary>
internal sealed class ProgressTracker
{
	internal static readonly TimeSpan DefaultInterval = TimeSpan.FromMilliseconds(250);
	/// <summary>
	/// Reading the clock every tick would cost more than the work being counted, so it is sampled
	/// after 16 ticks.
	/// </summary>
	internal const int TicksPerClockRead = 16;

	private readonly IProgress<LayoutProgress> sink;
	private readonly long intervalTimestampTicks;
	private long lastReportTimestamp;
	private int ticksSinceClockRead;
	private LayoutStage stage;
	private long workUnits;
	private int pagesLaidOut;
	private int pagesRendered;
	private int? totalPages;

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private ProgressTracker(IProgress<LayoutProgress> sink, LayoutStage stage, long workUnits, TimeSpan interval)
	{
		this.sink = sink;
		this.stage = stage;
		this.workUnits = workUnits;
		// The interval is converted to Stopwatch ticks so it can be compared directly with
		// timestamp differences; 250 ms at a frequency of 10,000,000 gives 2,500,000.
		intervalTimestampTicks = (long)(interval.TotalSeconds * System.Diagnostics.Stopwatch.Frequency);
		lastReportTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
		ticksSinceClockRead = 0;
	}

	/// <summary>
	/// Returns null when there is no sink, so callers can skip tracking with a null-conditional
	/// call.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public static ProgressTracker? For(IProgress<LayoutProgress>? sink, LayoutStage stage, long initialWorkUnits = 0, TimeSpan? interval = null)
		=> sink is null ? null : new ProgressTracker(sink, stage, initialWorkUnits, interval ?? DefaultInterval);

	public long WorkUnits
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		get => workUnits;
	}

	public LayoutProgress Snapshot
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		get
		{
			return new(stage, workUnits, pagesLaidOut, pagesRendered, totalPages);
		}
	}

	/// <summary>
	/// Records one unit of in-stage work. The clock is read only every
	/// <see cref="TicksPerClockRead"/> ticks, and a reading is published at most
	/// once per interval; see <see cref="EnterStage"/> for the immediate report a
	/// stage transition uses.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public void Tick()
	{
		workUnits++;
		// The counter runs from 0 to 16 before the clock is read, so a read happens every 17th
		// tick.
		if (ticksSinceClockRead < TicksPerClockRead)
		{
			ticksSinceClockRead++;
			return;
		}
		ticksSinceClockRead = 0;
		if (System.Diagnostics.Stopwatch.GetTimestamp() - lastReportTimestamp < intervalTimestampTicks)
		{
			return;
		}
		Report();
	}

	/// <summary>
	/// Publishes a stage transition immediately (bypassing the interval check
	/// <see cref="Tick"/> uses) so the first reading each stage produces is never
	/// delayed by a prior stage's still-fresh throttle clock.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public void EnterStage(LayoutStage next)
	{
		stage = next;
		Report();
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public void PagesLaidOut(int count)
	{
		// Max keeps the count from shrinking when a lower value is passed.
		pagesLaidOut = Math.Max(pagesLaidOut, count);
		Report();
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public void PagesRendered(int count)
	{
		pagesRendered = Math.Max(pagesRendered, count);
		Report();
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public void SetTotalPages(int count)
	{
		// A null total counts as zero, so the first call always sets it and later calls cannot
		// lower it.
		totalPages = Math.Max(totalPages ?? 0, count);
		Report();
	}

	public bool SinkFaulted
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		get;
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private set;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public void Report()
	{
		// The timestamp and tick counter reset even when nothing is sent, so throttling stays
		// aligned with report attempts.
		lastReportTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
		ticksSinceClockRead = 0;
		if (SinkFaulted)
		{
			return;
		}
		try
		{
			sink.Report(new(stage, workUnits, pagesLaidOut, pagesRendered, totalPages));
		}
		catch (Exception)
		{
			SinkFaulted = true;
		}
	}
}
