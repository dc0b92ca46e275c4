/*
 * Immutable records holding copied parts, each with a string-to-string ParaIds map, alongside
 * numbered section assignments.
 */
using System.Collections.Generic;

namespace Lornetec.Docx.RedlineSideBySide;

sealed record RunnerSplit(IReadOnlyList<RunnerCopy> Copies,
    IReadOnlyList<RunnerAssignment> Assignments);

sealed record RunnerCopy(string SourcePart, string Kind, int Copy,
    IReadOnlyDictionary<string, string> ParaIds);

/// <summary>
/// SourcePart and Copy mirror the same-named RunnerCopy fields.
/// </summary>
sealed record RunnerAssignment(int Section, string Kind, string Type,
    string SourcePart, int Copy);
