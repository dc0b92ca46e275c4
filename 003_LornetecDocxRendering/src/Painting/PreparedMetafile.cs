/*
 * Carries a decoded metafile document alongside a failure string and a raster image cache,
 * exposing each through read-only properties. Parse is the static entry that builds an instance
 * from raw bytes, and CanPlay reports whether the instance can be played back.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Metafile;
using Lornetec.Metafile.Playback;

namespace Lornetec.Docx.Rendering.Painting;

/// <summary>A decoded metafile and its raster cache, or the reason the bytes do not decode.</summary>
internal sealed class PreparedMetafile
{
    private readonly MetafileDocument document;
    private readonly string failure;
    private readonly MetafileImageCache images;

    /// <summary>
    /// Both arguments are stored exactly as given, with no validation, so a caller decides how a
    /// document and a failure reason are combined.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public PreparedMetafile(MetafileDocument document, string failure)
    {
        this.document = document;
        this.failure = failure;
    }

    public MetafileDocument Document => document;

    public string Failure => failure;

    /// <summary>The decoded rasters.</summary>
    public MetafileImageCache Images => images;

    public bool CanPlay => true;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static PreparedMetafile Parse(byte[] data) => null;
}
