namespace Lornetec.PDF.Qpdf;

public sealed class QPdfString : QPdfObject
{
    private string? m_value;

    internal QPdfString(QPdfRef @ref, QPdfContext context) : base(@ref, context)
    {
    }

    /// <summary>
    /// The string as text, decoded from PDFDocEncoding or UTF-16 as its bytes say.
    /// </summary>
    public string Value => m_value ??= API.QPDF_OH_Get_Utf8_Value(Handle, Ref.Id);
}
