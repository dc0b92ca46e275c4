namespace Lornetec.PDF.Qpdf;

public sealed class QPdfName : QPdfObject
{
    private string? m_value;

    internal QPdfName(QPdfRef @ref, QPdfContext context) : base(@ref, context)
    {
    }

    /// <summary>
    /// The name with its leading slash, e.g. "/Page".
    /// </summary>
    public string Value => m_value ??= API.QPDF_OH_Get_Name(Handle, Ref.Id);
}
