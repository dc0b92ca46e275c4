using System;

namespace Lornetec.PDF.Qpdf.Models
{
  /// <summary>
  /// Builder for creating and customizing new PDF pages.
  /// </summary>
  public sealed class QPdfPageBuilder
  {
    /// <summary>
    /// The builder owns the page dictionary from construction until it is inserted; every fluent
    /// call mutates this same object.
    /// </summary>
    private readonly QPdfDoc doc;
    private readonly QPdfContext ctx;
    private readonly QPdfDict dict;
    private readonly QPdfPage page;

    // Cached Annots array if any annotations have been added
    private QPdfArray? annotsArray;

    /// <summary>
    /// Width and height go into the MediaBox with its origin at 0,0, so a 612 by 792 page gets
    /// /MediaBox [0 0 612 792].
    /// </summary>
    internal QPdfPageBuilder(QPdfDoc doc, double width, double height)
    {
      this.doc = doc;
      ctx = doc.Context;

      // Create the page dictionary
      dict = ctx.CreateDict(true);
      dict.ReplaceKey("/Type", ctx.CreateName("/Page"));
      dict.ReplaceKey(PdfKeys.PageDictionary.MediaBox, MakeRect(0, 0, width, height));
      // Resources and Contents start empty so the page is complete before any text is drawn.
      dict.ReplaceKey(PdfKeys.PageDictionary.Resources, ctx.CreateDict(false));
      dict.ReplaceKey(PdfKeys.PageDictionary.Contents, ctx.CreateArray());

      // The page wrapper shares this dictionary, so later key changes made through the builder are
      // visible through it.
      page = new QPdfPage(this.dict);
    }

    /// <summary>
    /// Draw text onto this page.
    /// </summary>
    /// <param name="font">The standard PDF font to use.</param>
    /// <param name="x">X pos of the text.</param>
    /// <param name="y">Y pos of the text.</param>
    /// <param name="text">The text to draw.</param>
    /// <returns>This builder</returns>
    /// <seealso cref="QPdfPage.DrawText"/>
    public QPdfPageBuilder DrawText(QPdfStandardFont font, double size, double x, double y, string text)
    {
      page.DrawText(font, size, x, y, text);
      return this;
    }

    /// <summary>
    /// Set the CropBox for this page.
    /// </summary>
    public QPdfPageBuilder CropBox(double llx, double lly, double urx, double ury)
    {
      dict.ReplaceKey(PdfKeys.PageDictionary.CropBox, MakeRect(llx, lly, urx, ury));
      return this;
    }

    /// <summary>
    /// Set the rotation for this page.
    /// </summary>
    /// <param name="degrees">Rotation in degrees (must be a multiple of 90).</param>
    public QPdfPageBuilder Rotate(int degrees)
    {
      // Negative and zero multiples pass this check, so -90 and 0 are accepted as they are.
      if (degrees % 90 != 0)
      {
        throw new ArgumentException("Page rotation must be a multiple of 90 degrees", nameof(degrees));
      }
      dict.ReplaceKey(PdfKeys.PageDictionary.Rotate, ctx.CreateInteger(degrees));
      return this;
    }

    /// <summary>
    /// Add a GoTo link annotation targeting another page.
    /// </summary>
    /// <param name="llx">Lower-left X of link rectangle.</param>
    /// <param name="lly">Lower-left Y of link rectangle.</param>
    /// <param name="urx">Upper-right X of link rectangle.</param>
    /// <param name="ury">Upper-right Y of link rectangle.</param>
    /// <param name="target">Destination page.</param>
    public QPdfPageBuilder AddGoToLink(double llx, double lly, double urx, double ury, QPdfPage target)
    {
      // The destination array is built from the target page, so the target must already belong to
      // this context.
      QPdfArray dest = QPdfDest.Xyz(ctx, target);
      QPdfDict action = ctx.CreateDict(false);
      action.ReplaceKey(PdfKeys.AnnotationDictionary.Type, ctx.CreateName("/Action"));
      action.ReplaceKey("/S", ctx.CreateName("/GoTo"));
      action.ReplaceKey("/D", dest);

      QPdfDict annot = ctx.CreateDict(true);
      annot.ReplaceKey(PdfKeys.AnnotationDictionary.Type, ctx.CreateName("/Annot"));
      annot.ReplaceKey(PdfKeys.AnnotationDictionary.Subtype, ctx.CreateName("/Link"));
      annot.ReplaceKey(PdfKeys.AnnotationDictionary.Rect, MakeRect(llx, lly, urx, ury));
      // A link gets no visible border, and /H /N means no highlight when it is clicked.
      annot.ReplaceKey("/Border", MakeBorder());
      annot.ReplaceKey("/H", ctx.CreateName("/N"));
      annot.ReplaceKey("/A", action);

      AddAnnotation(annot);
      return this;
    }

    /// <summary>
    /// Add a file attachment annotation.
    /// </summary>
    /// <param name="llx">Lower-left X of attachment.</param>
    /// <param name="lly">Lower-left Y of attachment.</param>
    /// <param name="urx">Upper-right X of attachment.</param>
    /// <param name="ury">Upper-right Y of attachment.</param>
    /// <param name="file">The file attachment specification.</param>
    /// <param name="label">Text label shown as a tooltip.</param>
    public QPdfPageBuilder AddFileAttachment(double llx, double lly, double urx, double ury, QPdfFileSpec file, string label)
    {
      QPdfDict annot = ctx.CreateDict(true);
      annot.ReplaceKey(PdfKeys.AnnotationDictionary.Type, ctx.CreateName("/Annot"));
      annot.ReplaceKey(PdfKeys.AnnotationDictionary.Subtype, ctx.CreateName("/FileAttachment"));
      annot.ReplaceKey(PdfKeys.AnnotationDictionary.Rect, MakeRect(llx, lly, urx, ury));
      annot.ReplaceKey("/Name", ctx.CreateName("/Paperclip"));
      annot.ReplaceKey("/FS", file.Dict);
      // The label is stored as /Contents, the annotation text that viewers show for it.
      annot.ReplaceKey("/Contents", label);

      AddAnnotation(annot);
      return this;
    }

    // -- public methods --------------------------------------------------------

    public QPdfPage AppendToDocument() => InsertPage(0);

    public QPdfPage PrependToDocument() => InsertPage(1);

    // -- internal methods ------------------------------------------------------

    private QPdfPage InsertPage(int where)
    {
      // /Annots is written only at insertion, and only if at least one annotation was added, so
      // pages without annotations carry no empty array.
      if (annotsArray != null)
      {
        dict.ReplaceKey(PdfKeys.PageDictionary.Annots, annotsArray);
      }

      // A non-zero return code from qpdf becomes an exception rather than a page that is silently
      // missing.
      int rc = API.QPDF_Add_Page(doc.Context.Handle, doc.Context.Handle, dict.Ref.Id, where);

      return rc == 0
        ? page
        : throw new InvalidOperationException($"qpdf_add_page failed with code {rc}");
    }

    private void AddAnnotation(QPdfDict annot)
    {
      // The array is created lazily on the first annotation and reused for all later ones, keeping
      // their order.
      annotsArray ??= ctx.CreateArray();
      annotsArray.Add(annot);
    }

    private QPdfArray MakeRect(double llx, double lly, double urx, double ury)
    {
      QPdfArray arr = ctx.CreateArray();
      arr.Add(ToQPdfObject(llx));
      arr.Add(ToQPdfObject(lly));
      arr.Add(ToQPdfObject(urx));
      arr.Add(ToQPdfObject(ury));
      return arr;
    }

    private QPdfArray MakeBorder()
    {
      // /Border [0 0 0]: no visible border
      QPdfArray border = ctx.CreateArray();
      border.Add(ctx.CreateInteger(0));
      border.Add(ctx.CreateInteger(0));
      border.Add(ctx.CreateInteger(0));
      return border;
    }

    /// <summary>
    /// Whole numbers are written as PDF integers and all others as reals, so 612.0 becomes 612 and
    /// 0.5 stays 0.5; infinity and NaN are written as reals.
    /// </summary>
    private QPdfObject ToQPdfObject(double d) =>
      d == Math.Floor(d) && !double.IsInfinity(d)
        ? ctx.CreateInteger((long)d)
        : ctx.CreateReal(d);
  }
}
