#nullable enable

namespace Lornetec.Docx.RedlineSideBySide;

/// A source's comment body with the Ids of its paragraphs and its Author/Date/Initials
internal sealed record SourceComment(string Id, string Text, IReadOnlyList<string> ParaIds, string? Author, string? Date, string? Initials);
