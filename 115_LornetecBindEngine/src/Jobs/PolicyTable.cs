using System.Collections.Generic;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>
/// One policy: the text to match against and the terms to look up in that text.
/// </summary>
/// <param name="Kind">The output kind this policy applies to.</param>
/// <param name="Text">Raw text to match against.</param>
/// <param name="Terms">Search terms.</param>
internal sealed record PolicyTable(OutputKind Kind, string Text, IReadOnlyList<string> Terms);
