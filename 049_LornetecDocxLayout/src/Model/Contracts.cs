/*
 * Declares immutable records for layout diagnostics, which carry a three-level severity, and for
 * hyphenation and table-compatibility options; each options record offers a shared default
 * instance that holds only its initializer defaults.
 */
using System.Numerics;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Model;

public enum DiagnosticSeverity
{
    Info,
    Warning,
    Error
}

public sealed record Diagnostic(string Code, DiagnosticSeverity Severity, string Message, string SourcePath = "");

public sealed record HyphenationOptions
{
    public static HyphenationOptions Disabled { get; } = new();

    public bool AutoHyphenation { get; init; }

    public double HyphenationZone { get; init; } = 18;

    public int ConsecutiveHyphenLimit { get; init; }

    public bool DoNotHyphenateCaps { get; init; }

    public string? Language { get; init; }
}

public sealed record TableCompatibilityOptions
{
    public static TableCompatibilityOptions None { get; } = new();

    public bool GrowAutofit { get; init; }

    public bool LayoutRawTableWidth { get; init; }

    public bool DoNotAutofitConstrainedTables { get; init; }

    /// <summary>
    /// True when any of the three flags is set; for example, setting only LayoutRawTableWidth
    /// yields true.
    /// </summary>
    public bool KeepRawTableWidth => GrowAutofit || LayoutRawTableWidth || DoNotAutofitConstrainedTables;
}
