/*
 * Gathers one text-output record's position, clip rectangle, characters and spacing into a
 * stack-only value, adding the font's symbol flag and a caller-supplied break spacing.
 */
using Lornetec.Metafile.Emf;
using Lornetec.Metafile.Model;
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

internal sealed partial class EmfPlayer : IDisposable
{
    /// <summary>
    /// A ref struct because it holds spans over the record's text and advance widths, so it cannot
    /// outlive the stack frame that built it.
    /// </summary>
    private readonly ref struct GdiText
    {
        public SKPoint Reference { get; init; }
        public uint Options { get; init; }
        public bool HasRect { get; init; }
        public RectL Rect { get; init; }
        public int CharCount { get; init; }
        public bool IsUnicode { get; init; }
        public ReadOnlySpan<char> Text { get; init; }
        public ReadOnlySpan<byte> AnsiText { get; init; }
        public ReadOnlySpan<int> Dx { get; init; }
        /// <summary>
        /// True only for ANSI text drawn with a symbol font, so Unicode text never sets it.
        /// </summary>
        public bool SymbolBytes { get; init; }
        public float CharExtra { get; init; }
        public float BreakExtra { get; init; }

        public static GdiText From(EmfText t, GdiFont font, float breakExtra) => new()
        {
            Reference = t.Reference,
            Options = t.Options,
            HasRect = t.HasRect,
            Rect = t.Rect,
            CharCount = t.CharCount,
            IsUnicode = t.IsUnicode,
            Text = t.Text,
            AnsiText = t.AnsiText,
            Dx = t.Dx,
            SymbolBytes = !t.IsUnicode && font.IsSymbol,
            BreakExtra = breakExtra,
        };
    }
}
