namespace Lornetec.PDF.Qpdf;

/// <summary>
/// Object number and generation of a PDF object; direct objects have 0 0.
/// </summary>
public readonly record struct QPdfObjectId(int Id, int Generation);
