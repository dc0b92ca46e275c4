namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// One entry in a paragraph's explicit custom tab list (OOXML
/// <c>&lt;w:tab&gt;</c>). Numeric interop type. Contains no runtime object
/// references — safe to send across the native boundary.
/// </summary>
public readonly record struct TabStop(
    double Position,
    TabAlignment Alignment,
    TabLeader Leader);
