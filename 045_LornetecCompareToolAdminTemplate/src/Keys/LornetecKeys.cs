namespace Lornetec.CompareTool.AdminTemplates.Keys;

/// <summary>
/// Holds the top category key that the block comments name as category.
/// </summary>
public static class LornetecKeys
{
    /// <summary>
    /// Resolves to the string "Lornetec", used as the category lookup.
    /// </summary>
    public const string Lornetec = nameof(Lornetec);
}
