namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// An anchored drawing at a point in the inline stream.
///
/// Its geometry rides in the <see cref="Model.AnchoredObject"/> it carries.
/// </summary>
public sealed record FloatingAnchor(AnchoredObject Object) : Inline;
