using System;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// <summary>
/// A regex match within a document, projected for the suggest endpoints.
/// <see cref="Document"/> + <see cref="Span"/> locate the match;
/// <see cref="Text"/> is the surface string. <see cref="Snippet"/>
/// is a short window cut from around the match for UI display.
/// <see cref="Demoted"/> carries the reason a match is low confidence,
/// so the UI can ask for review.
/// </summary>
public sealed record Occurrence(
    DocumentVersionRef Document,
    PiiSpan Span,
    string Text,
    string? Snippet,
    SuppressionReason? Demoted);
