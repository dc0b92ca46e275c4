namespace Lornetec.Bind.Text;

using System.Collections.Generic;
using Lornetec.Bind.Types;

/// <summary>
/// The find pattern catalogue and whether regex patterns are allowed.
/// </summary>
public sealed record FindPatterns(IReadOnlyList<PatternDto> Catalogue, bool AllowRegex);
