using System.Collections.Generic;

namespace Lornetec.Docx.Compare.Tables.Alignment;

// Types for table alignment and splitting

internal record SplitPlan(Dictionary<string, List<TableSplit>> SplitsByTable);
