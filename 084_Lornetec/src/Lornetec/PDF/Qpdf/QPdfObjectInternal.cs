/*
 * Object wrapper that only code in this assembly can construct.
 */
namespace Lornetec.PDF.Qpdf;

public sealed class QPdfObjectInternal : QPdfObject
{
    internal QPdfObjectInternal(QPdfRef @ref, QPdfContext context) : base(@ref, context)
    {
    }
}
