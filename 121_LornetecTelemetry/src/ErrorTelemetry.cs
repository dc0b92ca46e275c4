namespace Lornetec.Telemetry;

/// <summary>The error event: where the failure happened, the exception type, up to three inner
/// exception types, the HRESULT, an optional producer code and the own-code stack frames (other
/// frames are only counted) - never a message.</summary>
public static class ErrorTelemetry
{
    public const string EventName = "Error";
    public const int FrameLimit = 8;

    /// <summary>The error event spec; the area is one of the given choices.</summary>
    public static TelemetryEventSpec Spec(params string[] areas) => new(
        EventName,
        TelemetrySwitch.Errors,
        [
            TelemetryProperty.Choice("area", areas),
            new TelemetryProperty("stage", TelemetryKind.Code),
            new TelemetryProperty("type", TelemetryKind.Code),
            new TelemetryProperty("inner", TelemetryKind.Code),
            new TelemetryProperty("hresult", TelemetryKind.Code),
            new TelemetryProperty("code", TelemetryKind.Code),
            new TelemetryProperty("frames", TelemetryKind.Code),
            TelemetryProperty.Count("others"),
            TelemetryProperty.Flag("handled")]);

    /// <param name="exception">The failure; an aggregate with a single cause lists that cause
    /// among the inner types.</param>
    /// <param name="stage">Where the failure happened, as text (a job type name, a writer name).</param>
    /// <param name="handled">False when the failure ended the run outside any catch.</param>
    /// <param name="codeOf">The producer-chosen code of the failure; null or empty when the area
    /// carries none.</param>
    public static TelemetryEvent Describe(
        Exception exception, string area, string stage, bool handled, Func<Exception, string?>? codeOf = null)
    {
        var inner = new List<CodeNames>();
        // Starts at the single cause of an aggregate, but never lists the exception itself, so
        // skipping it does not use up one of the three places. Example:
        // Aggregate(IOException(SocketException)) gives inner = IOException, SocketException.
        for (var cause = Unwrap(exception); cause != null && inner.Count < 3; cause = cause.InnerException)
        {
            if (!ReferenceEquals(cause, exception))
            {
                inner.Add(CodeNames.Of(cause.GetType()));
            }
        }

        var frames = new List<CodeNames>();
        var thirdParty = 0;
        foreach (var method in Frames(exception))
        {
            // Own code is recognised only by the "Lornetec" namespace prefix. Frames with no
            // declaring type or namespace count as others.
            if (method.DeclaringType?.Namespace?.StartsWith("Lornetec", StringComparison.Ordinal) == true)
            {
                // Own frames beyond the eighth are dropped, not added to others. Example: 12 own
                // and 5 foreign frames give 8 frames and others = 5.
                if (frames.Count < FrameLimit)
                {
                    frames.Add(CodeNames.Of(method));
                }
            }
            else
            {
                thirdParty++;
            }
        }

        return TelemetryEvent.Of(
            EventName,
            ("area", area),
            ("stage", CodeNames.Identifier(stage)),
            ("type", CodeNames.Of(exception.GetType())),
            ("inner", inner.Count > 0 ? CodeNames.Of(inner) : null),
            ("hresult", CodeNames.HResult(exception.HResult)),
            ("code", CodeNames.Identifier(codeOf?.Invoke(exception))),
            ("frames", frames.Count > 0 ? CodeNames.Of(frames) : null),
            ("others", thirdParty),
            ("handled", handled));
    }

    /// <summary>An aggregate with exactly one inner exception yields that exception; anything
    /// else is returned as itself.</summary>
    private static Exception Unwrap(Exception exception) =>
        exception is AggregateException { InnerExceptions: { Count: 1 } inner } ? inner[0] : exception;

    /// <summary>The methods of the exception's stack frames.</summary>
    private static IEnumerable<System.Reflection.MethodBase> Frames(Exception exception)
    {
        System.Diagnostics.StackFrame[] stackFrames;
        try
        {
            // Passing false leaves out file and line information. A failure here yields no frames,
            // and the event is still built.
            stackFrames = new System.Diagnostics.StackTrace(exception, false).GetFrames();
        }
        catch (Exception)
        {
            yield break;
        }

        // Frames is lazy, so the stack trace is read only when Describe enumerates it.
        foreach (var frame in stackFrames)
        {
            // Frames without a resolvable method are skipped and are not counted as others.
            if (frame.GetMethod() is { } method)
            {
                yield return method;
            }
        }
    }
}
