namespace Lornetec.PDF.Qpdf;

/// <summary>
/// Base of every wrapper around a qpdf object handle. A handle stays valid for the life of the
/// document it was made from; all handles are released together when the document is disposed.
/// </summary>
public abstract class QPdfObject
{
    internal QPdfObject(QPdfRef @ref, QPdfContext context)
    {
        Ref = @ref;
        Context = context;
    }

    internal QPdfRef Ref { get; }

    internal QPdfContext Context { get; }

    internal API.HQPDFData Handle => Context.Handle;

    /// <summary>
    /// Object number and generation; a direct object gives 0 0.
    /// </summary>
    public QPdfObjectId GetId() =>
        new(API.QPDF_OH_Get_Object_Id(Handle, Ref.Id), API.QPDF_OH_Get_Generation(Handle, Ref.Id));

    public bool IsIndirect() => API.QPDF_OH_Is_Indirect(Handle, Ref.Id);

    /// <summary>
    /// PDF syntax for the object; an indirect object gives its reference ("12 0 R").
    /// </summary>
    public string Unparse() => API.QPDF_OH_Unparse(Handle, Ref.Id);

    /// <summary>
    /// PDF syntax for the object, an indirect object being written out in full.
    /// </summary>
    public string UnparseResolved() => API.QPDF_OH_Unparse_Resolved(Handle, Ref.Id);

    public override string ToString() => $"{GetType().Name} {Unparse()}";
}

/// <summary>
/// Handle operations that keep the wrapper's own type.
/// </summary>
public static class QPdfObjectHandleExtensions
{
    /// <summary>
    /// Returns the object itself when it is already indirect; otherwise registers it as a new
    /// indirect object of the document and returns that.
    /// </summary>
    public static T MakeIndirect<T>(this T obj)
        where T : QPdfObject
    {
        if (obj.IsIndirect())
            return obj;

        return obj.Context.Resolve<T>(API.QPDF_Make_Indirect_Object(obj.Handle, obj.Ref.Id));
    }
}
