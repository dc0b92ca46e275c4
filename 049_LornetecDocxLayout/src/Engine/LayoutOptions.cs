namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Knobs for layout.
/// </summary>
public sealed record LayoutOptions
{
    /// <summary>The default options.</summary>
    public static LayoutOptions Default { get; } = new();

    /// <summary>
    /// Defaults to true; set false to lay out without keep rules.
    /// </summary>
    public bool ApplyKeepRules { get; init; } = true;
}
