using System.Collections.Generic;

namespace Lornetec.Docx.Layout.Model;

/// <summary>A single note and its content blocks.</summary>
public sealed record NoteModel(
    int Id,
    IReadOnlyList<DocumentBlock> Blocks);
