namespace Lornetec.Dms;

/// <summary>
/// Where an action (an <see cref="ExporterId"/>) is offered from; <see cref="Lornetec.CompareTool.Activation.LicensedFeatures.IsActionEnabled"/>
/// gates some actions by it.
/// </summary>
public enum ActionSource
{
    /// <summary>The desktop app (selector, progress window, save dialogs).</summary>
    Desktop,

    /// <summary>The simple (quick compare) actions.</summary>
    Simple,

    /// <summary>The output of a comparison.</summary>
    CompareOutput,

    /// <summary>A finished comparison result.</summary>
    ComparisonResult,

    /// <summary>An input file slot.</summary>
    Input,
}
