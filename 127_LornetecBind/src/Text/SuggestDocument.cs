using System.Collections.Generic;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// <summary>
/// Input to the suggest scanner. <see cref="DocumentVersionRef"/> is
/// carried alongside the page texts so the response can attribute occurrences
/// back to the document the caller submitted. <see cref="Language"/> is a
/// language hint for the scan.
/// </summary>
public sealed record SuggestDocument(
    DocumentVersionRef Ref,
    string? Title,
    string? Language,
    IReadOnlyList<PageText> Pages);
