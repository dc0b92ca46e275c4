using System.Collections.Generic;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Redaction;

/// <summary>
/// A document that has been read: its text recovered into per-page text and
/// its identity pinned to one version. This is the input a redaction works on.
/// </summary>
/// <param name="Document">The library document read.</param>
/// <param name="Version">The version the text was computed from.</param>
/// <param name="Pages">The recovered text, one <see cref="PageText"/> per page.</param>
/// <param name="NotRead">The declination when text recovery could not run.</param>
internal sealed record ReadDocument(
    LibraryDocument Document,
    DocumentVersionRef Version,
    IReadOnlyList<PageText> Pages,
    NotScannedDto NotRead);
