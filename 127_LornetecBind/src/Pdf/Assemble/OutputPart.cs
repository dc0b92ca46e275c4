/*
 * Describes one index entry as a name with page runs, deriving its page total and a comma-joined
 * range text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>One index row.</summary>
public sealed record OutputPart(
    string Name,
    IReadOnlyList<PageRun> Runs,
    string? EntryId = null
)
{
    public int Pages => Runs.Sum(r => r.Count);
    /// <summary>
    /// Runs (1,3) and (7,7) give "1-3,7-7", and Pages gives 4.
    /// </summary>
    public string RunsText => string.Join(',', Runs.Select(r => $"{r.First.ToString(CultureInfo.InvariantCulture)}-{r.Last.ToString(CultureInfo.InvariantCulture)}"));
}
