using System.Collections.Generic;

namespace Lornetec.Settings.Collections;


/// <summary>
/// A problem finding a <see cref="AdminSource" />'s lists.
/// </summary>
/// <param name="Name">The name of the source this is for.</param>
/// <param name="Problem">The reason the source could not be found.</param>
/// <param name="List">If this problem surfaced while reading a list, which list. If <c>null</c>
/// it was a problem before any list was read.</param>
public sealed record AdminProblem (string Name, string Problem, string? List = null);
