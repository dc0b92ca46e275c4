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
    /// Inline formatted text.
    /// </summary>
    Text = 1 << 0,

    /// <summary>
    /// Section header with cross-reference link.
    /// </summary>
    SectionHeader = 1 << 1,

    /// <summary>
    /// Main-section anchor — a top-level heading.
    /// </summary>
    MainSection = 1 << 2,
}
