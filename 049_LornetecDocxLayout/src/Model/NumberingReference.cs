namespace Lornetec.Docx.Layout.Model;

/// <summary>A reference to a specific numbering level within a numId instance.</summary>
public readonly record struct NumberingReference(
    int NumId,
    int Level);
