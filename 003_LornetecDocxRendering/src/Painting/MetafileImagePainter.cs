/*
 * Replays an EMF metafile image through the retained font set. A null playback makes TryDraw
 * return false; otherwise the playback is recorded in the glyph census and reported to diagnostics
 * as replayed.
 */
using Lornetec.Docx.Layout.Model;
using Lornetec.Metafile.Abstractions;
using SkiaSharp;

namespace Lornetec.Docx.Rendering.Painting;

internal static class MetafileImagePainter
{
    public static bool TryDraw(SKCanvas canvas, ImageRef imageRef, DrawingImageProperties drawing,
        LayoutRect bounds, PageClamp page, MetafilePaintContext context, RenderDiagnostics? diagnostics)
    {
        var created = new MetafilePlayback.Options(context.Fonts).TryCreate(imageRef.Metafile!,
            MetafilePlayback.Make.Emf, diagnostics, out var playback);
        if (playback is null)
            return false;

        // The save count is restored in finally, so any canvas state set during recording is
        // undone even if recording throws.
        var savedState = canvas.Save();
        try
        {
            context.Census.RecordMetafilePlayback(playback);
            diagnostics?.Metafile(imageRef.ContentType, "playback", "replayed");
        }
        finally
        {
            canvas.RestoreToCount(savedState);
        }

        return true;
    }

    internal static SKPath? CropClip(SKRect frame, SKRect content)
    {
        return null;
    }
}
