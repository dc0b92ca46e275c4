namespace Lornetec.PDF.Qpdf
{
  /// <summary>
  /// Specifies which decode operations qpdf should attempt on PDF stream data.
  /// <para>
  /// Mirrors the <c>qpdf_stream_decode_level_e</c> enum in <c>qpdf-c.h</c> and must
  /// maintain the same integer values for interop.
  /// </para>
  /// </summary>
  public enum QPdfStreamDecodeLevel
  {
    /// <summary>
    /// No decoding; raw stream bytes are returned (default).
    /// </summary>
    None = 0,

    /// <summary>
    /// Apply generalised decodings only (e.g. Flate, LZW, RunLength).
    /// </summary>
    Generalized = 1,

    /// <summary>
    /// Apply specialised decodings only (e.g. image filters such as JBIG2, DCT, JPX).
    /// </summary>
    Specialized = 2,

    /// <summary>
    /// Apply both generalised and specialised decodings.
    /// </summary>
    All = 3,
  }
}
