using System.Collections.Generic;
using Lornetec.Bind.Text;

namespace Lornetec.Bind.Engine.Redaction;

/// <summary>
/// A scanned document together with the PII spans detected in it.
/// </summary>
internal sealed record ScannedDocument(
    SuggestDocument Document,
    IReadOnlyList<PiiSpan> Spans);
