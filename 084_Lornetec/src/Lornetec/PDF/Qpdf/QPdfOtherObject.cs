/*
 * Object wrapper that only code in this assembly can construct.
 */
namespace Lornetec.PDF.Qpdf;

public sealed class QPdfOtherObject : QPdfObject
{
    internal QPdfOtherObject(QPdfRef @ref, QPdfContext context) : base(@ref, context)
    {
    }
}
