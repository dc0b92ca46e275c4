namespace Lornetec.PDF.Qpdf.Models;

/// <summary>Helpers for PDF destination arrays (§12.3.2).</summary>
internal static class QPdfDest
{
    /// <summary>
    /// Builds an <c>/XYZ</c> destination: the page, then null left and a null or numeric top, then
    /// null zoom — leaving the omitted values unchanged.
    /// </summary>
    public static QPdfArray Xyz(QPdfContext ctx, QPdfPage page, double? top = null)
    {
        // The layout is [page /XYZ left top zoom]; null left and zoom keep the viewer's current
        // values. For example, top 700 gives [page /XYZ null 700 null].
        var arr = ctx.CreateArray();
        arr.Add(page.GetHandle());
        arr.Add(ctx.CreateName("/XYZ"));
        arr.Add(ctx.Null());
        arr.Add(top.HasValue ? ctx.CreateReal(top.Value) : ctx.Null());
        arr.Add(ctx.Null());
        return arr;
    }
}
