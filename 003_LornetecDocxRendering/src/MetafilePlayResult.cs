namespace Lornetec.Docx.Rendering;

/// <summary>
/// What playing one metafile reported back: its format, how many records drew and how many were
/// skipped, and the reasons given for what could not be drawn.
/// </summary>
internal sealed record MetafilePlayResult(
    string Format,
    int ObjectsRendered,
    int ObjectsSkipped,
    IReadOnlyList<string> UnsupportedReasons);
