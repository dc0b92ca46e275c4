namespace Lornetec.Telemetry;

/// <summary>A wrapped raw value whose rendering is constant, so that logs and telemetry never
/// carry it.</summary>
public sealed class Pseudonym
{
    private readonly string raw;

    private Pseudonym(string raw) => this.raw = raw;

    /// <summary>
    /// Null or empty yields no instance, so a Pseudonym always holds a non-empty value.
    /// </summary>
    public static Pseudonym? Of(string? raw) => string.IsNullOrEmpty(raw) ? null : new Pseudonym(raw);

    /// <summary>The wrapped value; internal so that only this assembly can read it.</summary>
    internal string GetRawValue() => this.raw;

    /// <summary>
    /// Constant text keeps string formatting and logging from exposing the value.
    /// </summary>
    public override string ToString() => "(pseudonym)";
}
