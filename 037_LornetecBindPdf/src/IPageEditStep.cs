namespace Lornetec.Bind.Pdf;

/// <summary>
/// One scrubbing action applied to a PDF through a page-edit session. A step edits the pages it
/// owns and reports its outcome as a <see cref="StepOutcome"/>.
/// </summary>
public interface IPageEditStep
{
    /// <summary>Identifier of this step.</summary>
    public string Id { get; }

    /// <summary>
    /// Apply this step to the document being edited, observing <paramref name="ct"/>.
    /// </summary>
    public StepOutcome Apply(PageEditContext context, System.Threading.CancellationToken ct);
}
