namespace Lornetec.PDF.Qpdf;

public sealed class QPdfArray : QPdfObject
{
    internal QPdfArray(QPdfRef @ref, QPdfContext context) : base(@ref, context)
    {
    }

    public int Length => API.QPDF_OH_Get_Array_N_Items(Handle, Ref.Id);

    /// <summary>
    /// The item at the index; qpdf gives a null object for an index out of range.
    /// </summary>
    public QPdfObject this[int index] => Context.Resolve(API.QPDF_OH_Get_Array_Item(Handle, Ref.Id, index));

    /// <summary>
    /// A snapshot of the items, so the array can be changed while the list is walked.
    /// </summary>
    public IReadOnlyList<QPdfObject> Items
    {
        get
        {
            var length = Length;
            var items = new List<QPdfObject>(length);
            for (var i = 0; i < length; i++)
            {
                items.Add(this[i]);
            }
            return items;
        }
    }

    public void Add(QPdfObject item) => API.QPDF_OH_Append_Item(Handle, Ref.Id, item.Ref.Id);

    public void Insert(int index, QPdfObject item) => API.QPDF_OH_Insert_Item(Handle, Ref.Id, index, item.Ref.Id);

    public void SetItem(int index, QPdfObject item) => API.QPDF_OH_Set_Array_Item(Handle, Ref.Id, index, item.Ref.Id);

    public void RemoveAt(int index) => API.QPDF_OH_Erase_Item(Handle, Ref.Id, index);
}
