namespace Lornetec.PDF.Qpdf;

/// <summary>
/// A qpdf object handle (<c>qpdf_oh</c>) within one document. Handle 0 is never issued by qpdf.
/// </summary>
internal readonly record struct QPdfRef(int Id)
{
    /// <summary>
    /// The handle as the native unsigned <c>qpdf_oh</c>.
    /// </summary>
    public uint Native => unchecked((uint)Id);

    public static implicit operator QPdfRef(int oh) => new(oh);
}
