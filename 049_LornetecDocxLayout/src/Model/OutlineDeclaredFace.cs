namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// The <c>w:ascii</c> family and half-point size of a maximal single
/// declared <c>w:pict</c> line box, the rule Microsoft Word's word-break
/// picture layout uses to place a composed shape (MS-DOCX section
/// 2.6.9.5). Equatable, so
/// <c>InlinePixelImageModel</c>'s default equality compares it and the
/// fragment cache round-trips it unchanged.
/// </summary>
internal readonly record struct OutlineDeclaredFace(
	string AsciiFamily,
	double FontSize);
