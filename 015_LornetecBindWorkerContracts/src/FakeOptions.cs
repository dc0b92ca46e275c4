using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lornetec.Bind.Worker.Contracts;

/// <summary>
/// The fake pool's test hooks, pinned here so the tests and the pool read
/// one string.
/// </summary>
public static class FakeOptions
{
    public const string Ms = "ms";
    /// <summary>Survive the claim's revocation.</summary>
    public const string IgnoreCancel = "ignoreCancel";
    /// <summary>Write no result at all.</summary>
    public const string Silent = "silent";
    public const string QuietMs = "quietMs";
    public const string Model = "model";
    public const string Mb = "mb";
    public const string Mode = "mode";

    /// <summary>
    /// The option-bag reads the pools all do. A malformed value throws:
    /// the suite that wrote it is its only caller, and a miss here is the
    /// suite's.
    /// </summary>
    public static int Number(this TaskSpec spec, string key, int fallback) =>
        spec.Options.TryGetValue(key, out var text)
            ? int.Parse(text, CultureInfo.InvariantCulture)
            : fallback;

    /// <summary>
    /// A missing key reads false. A present value goes through bool.Parse, which throws on anything
    /// but true or false text, as Number does on a non-integer.
    /// </summary>
    public static bool Flag(this TaskSpec spec, string key) =>
        spec.Options.TryGetValue(key, out var text) && bool.Parse(text);

    /// <summary>
    /// Fixture options, values written with InvariantCulture so Number and
    /// Flag read them back.
    /// </summary>
    public static Dictionary<string, string> Of(params (string Key, object Value)[] options) =>
        options.ToDictionary(o => o.Key, o => Convert.ToString(o.Value, CultureInfo.InvariantCulture)!);
}
