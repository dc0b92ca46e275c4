using System;
using System.Collections.Generic;
using Lornetec.Utilities.NetCore;
using JetBrains.Annotations;


namespace Lornetec.Telemetry;

/// <summary>One event after it has been dealt with - its code name, when, and what survived the catalogue's rules.</summary>
[PublicAPI]
public sealed record SentTelemetry(string Name, DateTimeOffset At, IReadOnlyDictionary<string, string> Properties);
