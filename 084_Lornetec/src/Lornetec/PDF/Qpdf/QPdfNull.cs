/*
 * Typed wrapper for a qpdf null object, which QPdfContext builds from a reference and its own
 * context.
 */
namespace Lornetec.PDF.Qpdf;


public sealed class QPdfNull : QPdfObject
{
    internal QPdfNull(QPdfRef @ref, QPdfContext context)
        : base(@ref, context) { }
}
