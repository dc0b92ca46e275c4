namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering;

// ── Column spec for the combined layout ─────────────────────────────────────
internal sealed record CombinedColumnSpec(
    int TemplateCell,
    bool PerDocument,
    bool IsPrimary,
    double WidthPct
);
