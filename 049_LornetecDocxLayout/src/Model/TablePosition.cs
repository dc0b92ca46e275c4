namespace Lornetec.Docx.Layout.Model;

/// <summary>A floating table's placement.</summary>
public sealed record TablePosition(TableAxisPosition Horizontal, TableAxisPosition Vertical, FloatingDistances FromText, bool AllowOverlap);
