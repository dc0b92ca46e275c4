using System.Collections.Generic;
using System.Threading;

namespace Lornetec.Bind.Text;

/// <summary>
/// Detects PII spans on one page, with an optional cancellation token.
/// </summary>
public interface IPiiModel
{
    IReadOnlyList<PiiSpan> Detect(PageText page, CancellationToken ct = default);
}
