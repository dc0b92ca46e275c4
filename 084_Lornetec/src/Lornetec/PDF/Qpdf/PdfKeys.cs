using System;

namespace Lornetec.PDF.Qpdf
{
  public static class PdfKeys
  {
    /// <summary>
    /// Keys from PDF 32000-1:2008 Table 219 (Document Catalog Dictionary).
    /// </summary>
    public static class DocumentCatalog
    {
      /// <summary>
      /// The key names keep their leading slash so they can be passed directly as PDF names.
      /// </summary>
      public const string AcroForm = "/AcroForm";
    }

    /// <summary>
    /// Keys from PDF 32000-1:2008 Table 220 (Entries in the Interactive Form Dictionary).
    /// </summary>
    public static class AcroFormDictionary
    {
      public const string Fields = "/Fields";
      public const string DR = "/DR";
      /// <summary>
      /// The form-wide DA is the default appearance string that a field's own /DA resolves up to
      /// through its hierarchy.
      /// </summary>
      public const string DA = "/DA";
    }

    /// <summary>
    /// Keys from PDF 32000-1:2008 Table 165 (Entries Common to All Annotation Dictionaries).
    /// </summary>
    public static class AnnotationDictionary
    {
      /// <summary>
      /// Type is shared by annotation and action dictionaries, and the page builder uses it for
      /// both.
      /// </summary>
      public const string Type = "/Type";
      public const string Subtype = "/Subtype";
      public const string Rect = "/Rect";
      public const string AP = "/AP";
      public const string P = "/P";
      public const string NM = "/NM";
    }

    /// <summary>
    /// Keys from PDF 32000-1:2008 Table 164 (Entries in an Appearance Dictionary).
    /// </summary>
    public static class AppearanceDictionary
    {
      /// <summary>
      /// N, R and D are the normal, rollover and down appearances of an annotation.
      /// </summary>
      public const string N = "/N";
      public const string R = "/R";
      public const string D = "/D";
    }

    /// <summary>
    /// Keys from PDF 32000-1:2008 Table 222 (Entries Common to all Field Dictionaries)
    /// and Table 223 (Variable Text Field Attributes).
    /// </summary>
    public static class FieldDictionary
    {
      public const string Parent = "/Parent";
      public const string Kids = "/Kids";
      public const string FT = "/FT";
      /// <summary>
      /// Tx is an /FT value that marks a text field, not a dictionary key, even though it is
      /// grouped with the field keys.
      /// </summary>
      public const string Tx = "/Tx";
      public const string V = "/V";
      public const string DA = "/DA";
      public const string T = "/T";
    }

    /// <summary>
    /// Keys from PDF 32000-1:2008 Table 116 (Entries in a Page Object).
    /// </summary>
    public static class PageDictionary
    {
      public const string Parent = "/Parent";
      /// <summary>
      /// The page builder writes Annots only when the page has annotations, and only at the moment
      /// the page is inserted.
      /// </summary>
      public const string Annots = "/Annots";
      public const string Resources = "/Resources";
      public const string Contents = "/Contents";
      public const string MediaBox = "/MediaBox";
      public const string CropBox = "/CropBox";
      public const string Rotate = "/Rotate";
    }

    /// <summary>
    /// Keys from PDF 32000-1:2008 Table 34 (Resource Dictionary) and
    /// Table 95 (Entries in a Form XObject Dictionary).
    /// </summary>
    public static class ResourceDictionary
    {
      public const string XObject = "/XObject";
      /// <summary>
      /// BBox is a Form XObject key from Table 95, grouped here with the resource keys.
      /// </summary>
      public const string BBox = "/BBox";
      public const string ExtGState = "/ExtGState";
    }
  }
}
