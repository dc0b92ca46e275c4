using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>
/// With Inventory or S1Hash left null, TargetsOf refuses this source.
/// </summary>
public sealed record PreparedSource(
    string Hash,
    string Path,
    int PageCount,
    DocumentText Text,
    MarkInventory? Inventory = null,
    string? S1Hash = null);

public sealed record GenerateOptions(
    string Root,
    IPreparedSources Sources,
    TaskRunner Run,
    string Components) {
    // the assembler needs the backdrop page sizes, which are per source and not per run: two
    // sources can cover in A4 and in Letter and set in yet another size, and a cover sized for
    // the wrong paper pushes the stamps off it.
    public Func<string, PaperSize, CancellationToken, Task<byte[]>>? Templates { get; init; }
    public SourcePreparation? Preparation { get; init; }
    public bool Verify { get; init; }

    /// <summary>
    /// Progress flows through to the caller, but only the terminal result is returned.
    /// </summary>
    public static TaskRunner Through(TaskDispatcher dispatcher) =>
        async (request, ct, progress) =>
            (await dispatcher.RunAsync(request, progress, ct).ConfigureAwait(false)).Terminal;

    // which workers answered, for the proof bundle's provenance. built from the worker's own
    // Hello, so the versions recorded are the ones it ships.
    public static string ComponentsOf(Hello hello) =>
        $"worker={hello.WorkerVersion};qpdf={hello.LibraryVersions.GetValueOrDefault("qpdf", "?")};" +
        $"pdfium={hello.LibraryVersions.GetValueOrDefault("pdfium", "?")}";

    // which scan the redaction reads. an inventory that doesn't cover this source refuses, it
    // doesn't fall back, because the cached geometry has to name this source rather than some other one.
    internal Func<ViewMatter, string, int, IMarkTargets>? Targets { get; init; }

    /// <summary>
    /// Checks run in this order and the first mismatch decides the refusal reason, so a missing
    /// inventory is reported before a hash or page-count mismatch. Only a source whose inventory
    /// hash, page count and S1 hash all match its own gets real targets.
    /// </summary>
    internal static IMarkTargets TargetsOf(PreparedSource source) =>
        source.Inventory is not { } inventory
            ? new NoInventory("no inventory for this version")
            : inventory.InputHash != source.Hash
                ? new NoInventory("the inventory was read from another S2")
                : inventory.PageCount != source.PageCount
                    ? new NoInventory("the inventory's page count isn't the S2's")
                    : source.S1Hash != source.Hash
                        ? new NoInventory("the S2 isn't its S1 and no mapping exists")
                        : new InventoryMarkTargets(inventory);

    /// <summary>
    /// A document absent from the view yields null without consulting the prepared sources.
    /// </summary>
    internal PreparedSource? Find(ViewMatter view, string documentId, int version) =>
        view.Doc(documentId) is { } document ? Sources.Find(document, version) : null;

    internal Func<Mark, ViewOp, string>? HitText { get; init; }
}

internal sealed class GenerateException(JobErrorKey errorKey, string detail) : Exception(detail) {
    public JobErrorKey ErrorKey { get; } = errorKey;
    /// <summary>
    /// A failure that names no step is reported as happening while redacting.
    /// </summary>
    public PreparationStep Step { get; init; } = PreparationStep.Redacting;
    public string? DocumentId { get; init; }
    public int? Page { get; init; }
    public IReadOnlyList<PageRefusalDto>? Refusals { get; init; }

    /// <summary>
    /// Only image build failures and timeouts default to retryable; any other key stays
    /// non-retryable unless the thrower sets it.
    /// </summary>
    public bool Retryable { get; init; } =
        errorKey is JobErrorKey.ImageBuildFailed or JobErrorKey.ImageBuildTimedOut;

    public JobFailedDto Failed(string jobId, bool retryable) => new() {
        JobId = jobId, ErrorKey = ErrorKey, Step = Step, DocumentId = DocumentId, Page = Page,
        Retryable = retryable, Refusals = Refusals
    };
}
