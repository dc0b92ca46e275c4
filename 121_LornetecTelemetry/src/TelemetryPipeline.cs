using System;
using System.Collections.Generic;
using System.Threading;
using log4net;


namespace Lornetec.Telemetry;

/// <summary>
/// Decides what happens to each event a process produces - checked against the switches, shaped by the catalogue, held for looking back at, and handed on to the sinks.
/// <para />
/// Any failure along the way drops that one event and is logged; to the rest of the process it's as though nothing had been produced.
/// </summary>
public sealed class TelemetryPipeline
{
    /// <summary>
    /// Keyed by event code name, using whatever comparer the caller's dictionary was built with.
    /// </summary>
    private readonly IReadOnlyDictionary<string, TelemetryEventSpec>        Catalogue;
    private readonly ITelemetrySender                                       Sender;
    private readonly Func<TelemetrySwitch, bool>                            Switches;
    private readonly TimeProvider                                           Clock;

    private static readonly ILog Log = LogManager.GetLogger(typeof(TelemetryPipeline));

    /// <summary>How many recent events are kept to look back at.</summary>
    public const int RecentLimit = 50;

    /// <summary>
    /// Newest entry at the head. Only touched under RecentLock, and never longer than RecentLimit
    /// once a Send has returned.
    /// </summary>
    private readonly LinkedList<SentTelemetry> RecentSent        = new();
    private readonly Lock                      RecentLock        = new();

    /// <param name="catalogue">The events this process knows how to send, by code name.</param>
    /// <param name="sender">Where what survives goes - one sink, or a <see cref="FanOut"/> over several.</param>
    /// <param name="on">Which switches are on - re-read on every use, so turning one off needs no call into this class to notice.</param>
    /// <param name="clock">When an event was dealt with - overridable so a test can name not merely what was seen, but at what moment.</param>
    public TelemetryPipeline(IReadOnlyDictionary<string, TelemetryEventSpec> catalogue,
                             ITelemetrySender                                sender,
                             Func<TelemetrySwitch, bool>                     on,
                             TimeProvider                                    clock)
    {
        Catalogue = catalogue;
        Sender    = sender;
        Switches  = on;
        Clock     = clock;
    }

    /// <summary>The <see cref="RecentLimit"/> most recent events dealt with, newest first - oldest evicted, copied out under the lock.</summary>
    public IReadOnlyList<SentTelemetry> Recent
    {
        get
        {
            // The copy is taken while the lock is held, so later sends can't change the list a
            // caller already holds.
            using var scope = RecentLock.EnterScope();

            return [.. RecentSent];
        }
    }

    /// <summary>Raised whenever <see cref="Recent"/> has been added to - on the thread that produced the event, for a handler to switch onto its own if it wanted one.</summary>
    public event Action? Sent;

    /// <summary>Whether events of this stream are produced and sent right now.</summary>
    public bool IsOn(TelemetrySwitch stream) =>
        Switches(stream);

    /// <summary>
    /// Does what with one event - looked up in the catalogue (and ignored if it isn't there, or its switch is off, rather than thrown - it's telemetry, not the work), shaped by
    /// the sanitiser, given a timestamp, and
    /// into the recent list and on to the sinks. Any failure in any of that is caught and logged at warning - nothing in this is allowed to break the process it's recording.
    /// </summary>
    /// <param name="telemetryEvent">The event to deal with.</param>
    /// <param name="secret">This machine's secret - asked for once for each event that gets past the catalogue and the switches.</param>
    /// <param name="common">Given the shaped values once, to add whatever common shaping belongs on every event.</param>
    public void Send(TelemetryEvent             telemetryEvent,
                     Func<byte[]>               secret,
                     Action<Dictionary<string, string>> common)
    {
        try
        {
            // Unknown names and streams that are switched off return quietly here. They are not
            // logged, and the secret is never asked for.
            if (!Catalogue.TryGetValue(telemetryEvent.Name, out TelemetryEventSpec? spec) ||
                !Switches(spec.Stream))
            {
                return;
            }

            // If the secret or the sanitiser throws, the catch below drops the event before it
            // reaches Recent or any sink.
            Dictionary<string, string> surviving = TelemetrySanitiser.Sanitise(spec, telemetryEvent, secret());
            // The common shaping changes this same dictionary, which becomes Properties, so its
            // additions appear both in Recent and at the sinks.
            common(surviving);

            // Takes the catalogue's name rather than the caller's. The timestamp is read after
            // shaping, so it marks when the event was dealt with, not when it was raised.
            var sent = new SentTelemetry(spec.Name, Clock.GetUtcNow(), surviving);

            // The event is recorded before it is sent. If a sink throws, the event still shows in
            // Recent, Sent is not raised, and a warning is logged.
            using (RecentLock.EnterScope())
            {
                RecentSent.AddFirst(sent);

                // The limit is checked after every add, so the list reaches at most 51 entries and
                // drops back to 50 straight away.
                if (RecentSent.Count > RecentLimit)
                {
                    RecentSent.RemoveLast();
                }
            }

            Sender.Send(sent);

            // A handler that throws is caught below too. It is logged as dropped even though the
            // event was already recorded and sent.
            Sent?.Invoke();
        }
        catch (Exception exn)
        {
            Log.Warn($"Telemetry event {telemetryEvent.Name} was dropped", exn);
        }
    }
}
