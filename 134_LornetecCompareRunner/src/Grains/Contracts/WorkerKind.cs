namespace Lornetec.CompareRunner.Grains.Contracts;

/// <summary>
/// The kind of silo-side worker a request is routed to. <see cref="Primary"/> requests, and any kind
/// without a dedicated worker, are served by the general worker.
/// </summary>
public enum WorkerKind
{
    Primary,
    Pdfium,
    Pptx,
    Xlsx,
}
