/*
 * Paths to a revision document and, when stamping applied, its stamped sources.
 */
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Docx.RedlineSideBySide;

public sealed record RedlineViewSources(FilePath RevisionPath, FilePath? LeftSourcePath, FilePath? RightSourcePath);
