namespace Lornetec.PDF.Qpdf.Models;

public static partial class QPdfOutlineCopier
{
    /// <summary>
    /// A destination of <paramref name="source"/> (an explicit array, or a name or string looked up in the
    /// document's destination tables) as its explicit array; null when it cannot be resolved.
    /// </summary>
    public static QPdfArray? ResolveDestination(QPdfDoc source, QPdfObject destination) =>
        NormaliseDest(destination, source);
}
