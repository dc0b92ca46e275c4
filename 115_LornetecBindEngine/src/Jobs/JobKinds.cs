/*
 * Defines four priority classes and three worker gates. Its delegates run a dispatched task with
 * optional progress and check a DOCX template against a paper size.
 */
using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine.Jobs;

public enum PriorityClass
{
    P0,
    P1,
    P2,
    P3,
}

public enum WorkerGate
{
    Pdfium,
    Convert,
    Onnx,
}

public delegate Task<TaskEvent> TaskRunner(DispatchRequest request, CancellationToken ct, IProgress<TaskEvent.Progress>? progress = null);

public delegate Task<CheckedTemplate> TemplateChecker(byte[] docx, PaperSize paper, CancellationToken ct);
