/*
 * Wraps a native qpdf object handle and, through the native type code query, asserts on
 * construction that it is not a dictionary, stream or array.
 */
using System;
using Lornetec.PDF.Extensions;
using Lornetec.Qpdf.Native;

namespace Lornetec.PDF.Qpdf;

public sealed class QPdfObjectInternal : QPdfObject
{
    internal QPdfObjectInternal(QPdfRef @ref, QPdfContext context) : base(@ref, context)
    {
        long type = QPdfFFI.qpdf_oh_get_type_code(context.NativeContext, @ref.Native);

        Tracing.Assert(type is not (QPdfFFI.ObjectType.Dictionary or QPdfFFI.ObjectType.Stream or QPdfFFI.ObjectType.Array));
    }
}
