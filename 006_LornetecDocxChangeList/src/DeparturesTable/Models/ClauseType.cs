using System;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Models;

/// <summary>
/// Interpretation of a departure row's clause cell.
/// </summary>
[Flags]
public enum ClauseType
{
    /// <summary>
    /// None must stay 0 so that the other members combine as distinct single bits.
    /// </summary>
    None = 0,

    /// <summary>
    /// Inline formatted text (ΔBR 12.6.2).
    /// </summary>
    Text = 1 << 0,

    /// <summary>
    /// Section header with cross-reference link (ΔBR 12.6.1).
    /// </summary>
    SectionHeader = 1 << 1,

    /// <summary>
    /// Main-section anchor — a top-level heading (ΔBR 12.6.3).
    /// </summary>
    MainSection = 1 << 2,
}
