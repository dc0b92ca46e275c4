/*
 * Ties a content-frame operator to an optional XObject reference or inline image, plus its
 * unit-to-user Affine.
 */
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Tokens;

namespace Lornetec.Bind.Pdf;

internal sealed record MappedImage(
    ContentFrame Frame,
    int Op,
    IndirectReference? XObject,
    InlineImage? Inline,
    Affine UnitToUser,
    IToken? InlineColorSpace = null
);
