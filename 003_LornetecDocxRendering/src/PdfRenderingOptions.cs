using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Rendering.Painting;
using System;

namespace Lornetec.Docx.Rendering;

/// <summary>
/// Options that control PDF rendering for a
/// <see cref="DocumentRenderer"/> or
/// <see cref="Pdf.PdfRenderer"/> call. Mirrors the
/// role of <see cref="RenderingOptions"/>
/// for the PNG path.
/// </summary>
public sealed record PdfRenderingOptions
{
    /// <summary>
    /// Raster image density used for PDF images and object bitmaps,
    /// expressed in pixels per PDF inch.
    /// </summary>
    public float? ImagePixelsPerInch { get; init; }

    /// <summary>
    /// Whether VML textbox text decoration, such as underline,
    /// should be drawn.
    /// </summary>
    public bool HonorVmlTextDecoration { get; init; } = true;

    /// <summary>
    /// Optional layout progress sink.
    /// </summary>
    public IProgress<LayoutProgress>? Progress { get; init; }

    /// <summary>
    /// Default options. Shipping callers should use
    /// <see cref="Shipping"/>.
    /// </summary>
    public static PdfRenderingOptions Default { get; } = new PdfRenderingOptions();
    /// <summary>
    /// The exact 300-PPI policy for shipping PDF output.
    /// </summary>
    public static PdfRenderingOptions Shipping { get; } = new PdfRenderingOptions
    {
        ImagePixelsPerInch = ShippingPixelsPerInch
    };
    /// <summary>
    /// Being a const, this is fixed at compile time, so the Shipping initializer above can use it
    /// whatever the declaration order. Changing it changes the Shipping policy.
    /// </summary>
    internal const float ShippingPixelsPerInch = 300f;
    internal ImageDensity? Density
    {
        // Density is rebuilt on each read and is null when no pixels-per-inch value is set, so
        // Default carries no density; Shipping gives ImageDensity.FromPixelsPerInch(300).
        get => ImagePixelsPerInch is null
            ? null
            : ImageDensity.OfPage(ImagePixelsPerInch.Value);
    }
}
