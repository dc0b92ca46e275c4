using SkiaSharp;
using Lornetec.Docx.Layout.Text;

namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// The default <see cref="IFontEnvironment"/>: real font discovery backed by SkiaSharp.
/// Owns a <see cref="FontResolver"/>, a HarfBuzz shaper and a Skia metrics provider, so
/// documents resolved through the same environment share typeface and shaping caches.
/// </summary>
public sealed class SystemFontEnvironment : IFontEnvironment, IDisposable
{
    /// <summary>The process-wide shared environment: one resolver cache and one shaper.</summary>
    public static SystemFontEnvironment Shared { get; } = new();

    private readonly FontResolver _resolver;
    private readonly HarfBuzzTextShaper _shaper;

    /// <summary>
    /// Each new environment starts with empty resolver and shaping caches; share one instance to
    /// reuse them.
    /// </summary>
    public SystemFontEnvironment()
    {
        _resolver = new FontResolver();
        _shaper = new HarfBuzzTextShaper();
        _metrics = new SkiaFontMetricsProvider();
    }

    /// <inheritdoc />
    public ResolvedFont Resolve(string? family, bool bold, bool italic) =>
        _resolver.Resolve(family, bold, italic);

    /// <summary>
    /// Explicit implementation keeps installed-only lookup off the public surface; callers must go
    /// through the interface.
    /// </summary>
    ResolvedFont IFontEnvironment.ResolveInstalled(string? family, bool bold, bool italic) =>
        _resolver.ResolveInstalled(family, bold, italic);

    /// <inheritdoc />
    public ResolvedFont ResolveForCharacter(string? family, bool bold, bool italic, int codepoint) =>
        _resolver.ResolveForCharacter(family, bold, italic, codepoint);

    private readonly IFontMetricsProvider _metrics;

    IFontMetricsProvider IFontEnvironment.Metrics => _metrics;

    ITextShaper IFontEnvironment.Shaper => _shaper;

    /// <inheritdoc />
    public void Dispose() => _shaper.Dispose();
}
