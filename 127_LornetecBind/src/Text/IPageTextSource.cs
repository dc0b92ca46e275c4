using System.Runtime.CompilerServices;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// <summary>
/// Where a job's text layer comes from. A document's state is asked about with
/// `Availability`, its pages are read with `Pages`, and `Ready` hands back the
/// document's text once it is there. The `Changed` event fires as a document's state
/// changes.
/// </summary>
public interface IPageTextSource {
    /// <summary>
    /// The document's state. Callers pass the slot's id (version-qualified) and sha.
    /// </summary>
    public ValueTask<TextAvailability> Availability(DocumentVersionRef doc, string sha256, CancellationToken ct);

    /// <summary>The document's text, page by page.</summary>
    public IAsyncEnumerable<PageText> Pages(DocumentVersionRef doc, string sha256, CancellationToken ct);

    /// <summary>
    /// The default returns null, so a source that does not override it never hands back ready text.
    /// </summary>
    public DocumentText? Ready(DocumentVersionRef doc, string sha256) => null;

    /// <summary>
    /// The document's own language claim; `null` when the source has none.
    /// </summary>
    public ValueTask<string?> Language(DocumentVersionRef doc, string sha256, CancellationToken ct) =>
        new((string?)null);

    /// <summary>Fires as a document's state changes; the default never fires.</summary>
    public event Action? Changed {
        // Empty accessors accept and drop subscriptions, so a source with no state changes needs
        // no event field.
        add { }
        remove { }
    }
}
