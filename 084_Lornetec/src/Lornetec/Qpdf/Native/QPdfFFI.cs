using Lornetec.PDF.Qpdf;

namespace Lornetec.Qpdf.Native;

/// <summary>
/// Raw qpdf calls in their C form (type codes as plain numbers), for checks that sit below the
/// typed object wrappers.
/// </summary>
internal static class QPdfFFI
{
    /// <summary>
    /// qpdf's <c>qpdf_object_type_e</c> values.
    /// </summary>
    internal static class ObjectType
    {
        public const long Array = (long)API.qpdf_object_type_e.ot_array;
        public const long Dictionary = (long)API.qpdf_object_type_e.ot_dictionary;
        public const long Stream = (long)API.qpdf_object_type_e.ot_stream;
    }

    public static long qpdf_oh_get_type_code(API.HQPDFData qpdf, uint oh) =>
        (long)API.QPDF_OH_Get_Type_Code(qpdf, unchecked((int)oh));
}
