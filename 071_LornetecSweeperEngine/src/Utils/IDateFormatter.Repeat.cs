namespace Lornetec.Sweeper.Engine.Utils;

/// <summary>
/// Reformats a date string into xsd:dateTime
/// </summary>
internal interface IDateFormatter
{
    /// <summary>
    /// Returns <paramref name="value"/> reformatted as xsd:dateTime, or <c>null</c> when it
    /// cannot be parsed so the caller can leave the original untouched.
    /// </summary>
    string? FormatDate(string value);
}
