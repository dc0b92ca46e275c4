/*
 * Scans one document version's page text for PII spans, at priority P1 unless another is given.
 */
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Text;

namespace Lornetec.Bind.Engine.Redaction;

public interface IPiiScanner
{
    Task<IReadOnlyList<PiiSpan>> ScanAsync(DocumentVersionRef version, IReadOnlyList<PageText> pages, CancellationToken ct, PriorityClass priority = PriorityClass.P1);
}
