namespace Lornetec.CompareTool.Configuration;

/// <summary>
/// Persists the in-window version selection preference.
/// Stored as a string in settings via <see cref="Lornetec.Json.CamelCaseStringEnumConverter"/>
/// so values survive enum reordering.
/// </summary>
[System.Serializable]
[System.Text.Json.Serialization.JsonConverter(typeof(Lornetec.Json.CamelCaseStringEnumConverter))]
public enum DmsPreviousVersionStrategy
{
    /// <summary>
    /// Picks the immediately preceding DMS version.
    /// </summary>
    ImmediatePrevious,

    /// <summary>
    /// Picks the nearest previous major DMS version.
    /// </summary>
    PreviousMajor
}
