namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering;

// ── Dynamic column descriptor for the combined-columns departure layout ─────
internal sealed record CombinedColumn(int TemplateCell, int? FileIndex, bool IsPrimary, double WidthPct);
