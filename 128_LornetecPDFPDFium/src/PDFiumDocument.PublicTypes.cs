/*
 * Declares the public nested types of PDFiumDocument: abstract contracts for the page list, a
 * page, and the page's content collections; the TextCharacter glyph record with its bit flags;
 * bookmark lookup grouped by page; named native resources registered on first use; and the
 * exception hierarchy for failed PDFium calls. The params overloads on the collections only
 * repackage arguments and forward to abstract sequence overloads. TextCharacter's Expand, Rewrite
 * and Restore methods return new instances, while UpdateWithFlag and the public RotationGroup
 * field change the instance in place. PerPageBookmarkAccess reads the page count once and builds
 * every page's bookmark list on the first valid index request, mapping each destination through
 * that page's ToLornetecCoordinates.
 */
namespace Lornetec.PDF.PDFium
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using Autofac;
  using Lornetec.Utilities.NetStandard.Diagnostics;
  using Lornetec.Utilities.NetStandard.Collections;
  using Lornetec.Utilities.NetStandard.Concurrency;
  using Lornetec.Utilities.NetStandard.Disposable;
  using Lornetec.Utilities.NetStandard.Extensions;
  using Lornetec.PDF.Common;
  using Lornetec.PDF.PDFium.Dtos;
  using Lornetec.PDF.Common.Drawing;
  using Lornetec.PDF.Common.Primitives;
  using Color = System.Drawing.Color;
  using Path = Lornetec.PDF.Common.Drawing.Path;

  // ReSharper disable InconsistentNaming
  public partial class PDFiumDocument : LockableDisposableBase
  {
    /// <summary>
    /// Subclasses supply storage for each add, insert and remove operation; the two concrete params
    /// overloads below only repackage their arguments into a sequence and forward, so each subclass
    /// implements one sequence-based path per operation.
    /// </summary>
    public abstract class PageCollection : IReadOnlyList<Page>
    {
      public abstract int Count { get; }
      public abstract Page this[int pageIndex] { get; }

      public abstract AddedPageInformation Add(Size newPageSize);
      public abstract AddedPageInformation Add(Page pageToCopy);
      public abstract IEnumerable<AddedPageInformation> Add(IEnumerable<Page> pagesToCopy);
      public abstract IEnumerable<AddedPageInformation> Add(PDFiumDocument documentToCopy);

      public abstract AddedPageInformation InsertAt(int pageIndex, Size newPageSize);
      public abstract AddedPageInformation InsertAt(int pageIndex, Page pageToCopy);
      public abstract IEnumerable<AddedPageInformation> InsertAt(int pageIndex, IEnumerable<Page> pagesToCopy);
      public abstract IEnumerable<AddedPageInformation> InsertAt(int pageIndex, PDFiumDocument documentToCopy);

      public abstract void RemoveAt(int pageIndex);

      public abstract IEnumerator<Page> GetEnumerator();

      public IEnumerable<AddedPageInformation> Add(params Page[] pagesToCopy)
      {
        // AsEnumerable gives the argument the static type IEnumerable<Page>, which selects the
        // abstract sequence overload; passing the bare Page[] would bind back to this params
        // overload and recurse.
        return Add(pagesToCopy.AsEnumerable());
      }

      /// <summary>
      /// Requiring a separate first page keeps a single-page call on the InsertAt(int, Page)
      /// overload, which wins over this expanded params form; e.g. InsertAt(2, a, b) forwards the
      /// sequence [a, b] with index 2.
      /// </summary>
      public IEnumerable<AddedPageInformation> InsertAt(int pageIndex, Page firstPageToCopy, params Page[] otherPagesToCopy)
      {
        return InsertAt(pageIndex, new[] { firstPageToCopy }.Concat(otherPagesToCopy));
      }

      /// <summary>
      /// The non-generic enumerator forwards to the generic one, so both walk the same pages.
      /// </summary>
      IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>
    /// Rectangle is computed once in the constructor as Transform * UntransformedRectangle, while
    /// Origin is recomputed on every read; MetaFlagValue is a bitmask of MetaFlag values, and each
    /// Is property tests one bit of it.
    /// </summary>
    public class TextCharacter
    {
      /// <summary>
      /// The setter is private, yet UpdateWithFlag ORs bits into it, so an existing instance's
      /// flags can grow after construction.
      /// </summary>
      public ushort MetaFlagValue { get; private set; }

      // Necessary for some PDF files where glyphs are rotated relative to text direction.
      public int RotationGroup;

      public bool IsTrailingSpace { get { return (MetaFlagValue & (ushort)MetaFlag.IsTrailingSpace) > 0; } }
      public bool IsIgnoredWhitespace { get { return (MetaFlagValue & (ushort)MetaFlag.IsIgnoredWhitespace) > 0; } }
      public bool IsInsideLineFrag { get { return (MetaFlagValue & (ushort)MetaFlag.IsInsideLineFrag) > 0; } }
      public bool IsBetweenLineFrags { get { return (MetaFlagValue & (ushort)MetaFlag.IsBetweenLineFrags) > 0; } }
      /// <summary>
      /// True if either extension bit is set: a flag value of 0x20 (from ExpandToRight) or 0x08
      /// (from ExpandToRightAndLeft or RestoreLineYFrom) both return true.
      /// </summary>
      public bool IsExtended { get { return (MetaFlagValue & (ushort)MetaFlag.ExtendedToRight ) > 0 ||
                                            (MetaFlagValue & (ushort)MetaFlag.ExtendedToRightAndLeft) > 0; } }
      public bool IsHyphen { get { return (MetaFlagValue & (ushort)MetaFlag.IsTrailingHyphen) > 0; } }
      public bool IsBulletPoint { get { return (MetaFlagValue & (ushort)MetaFlag.IsBulletPoint) > 0; } }

      public char Character { get { return _character; } }
      /// <summary>
      /// False only when the stored character is '\0'; any other char counts as Unicode.
      /// </summary>
      public bool IsUnicode { get { return Character != 0; } }

      public int Index { get; } // Index of character in its page object
      public FontSettings FontSettings { get; }

      /// <summary>
      /// Applies the transform on each access rather than caching it as Rectangle is.
      /// </summary>
      public Point Origin => Transform * UntransformedOrigin;
      public Point UntransformedOrigin { get; }
      public Rectangle UntransformedRectangle { get; }
      public AffineTransform Transform { get; }
      public Rectangle Rectangle { get; }

      private readonly char _character;

      public TextCharacter(char character, FontSettings fontSettings, Point untransformedOrigin, Rectangle untransformedRectangle, AffineTransform transform, int rotationGroup, int index, ushort flag=0)
      {
        // Only the 32 values from -15 through 16 pass; the other constructors pass 0.
        Assert.That(-15 <= rotationGroup && rotationGroup <= 16, "-15 <= rotationGroup && rotationGroup <= 16");

        _character = character;
        FontSettings = fontSettings;
        UntransformedOrigin = untransformedOrigin;
        UntransformedRectangle = untransformedRectangle;
        Transform = transform;
        RotationGroup = rotationGroup;
        Index = index;
        // A flag of 0, the default, means no MetaFlag bit is set.
        MetaFlagValue = flag;

        Rectangle = Transform * UntransformedRectangle;
      }

      /// <summary>
      /// The constructor above with the origin named as the transform-aware callers name it;
      /// isModified is the meta flag value.
      /// </summary>
      public TextCharacter(char character, FontSettings fontSettings, Point origin, Rectangle untransformedRectangle, AffineTransform transform, int rotationGroup, int index, int isModified)
        : this(character, fontSettings, origin, untransformedRectangle, transform, rotationGroup, index, (ushort)isModified)
      {
      }

      /// <summary>
      /// A character made from raw page text: rawPoint is the origin and rectangle the box before
      /// charAffineTransform. The map index and render mode of raw text are not kept.
      /// </summary>
      public TextCharacter(char character, FontSettings fontSettings, Point rawPoint, Rectangle rectangle, AffineTransform charAffineTransform, int index, int mapIndex, TextRenderMode renderMode)
        : this(character, fontSettings, rawPoint, rectangle, charAffineTransform, 0, index)
      {
      }

      /// <summary>
      /// A synthetic character (e.g. a reconstructed space): tctOrder is its index; the stroke width
      /// and character code are not kept.
      /// </summary>
      public TextCharacter(char character, FontSettings fontSettings, Point locationBeforeTransformation, Rectangle rectangle, AffineTransform transformation, float strokeWidth, int tctOrder, int charCode)
        : this(character, fontSettings, locationBeforeTransformation, rectangle, transformation, 0, tctOrder)
      {
      }

      /// <summary>PDF text rendering modes (ISO 32000-1, 9.3.6, Tr operator).</summary>
      public enum TextRenderMode
      {
          Fill = 0,
          Stroke = 1,
          FillStroke = 2,
          Invisible = 3,
          FillClip = 4,
          StrokeClip = 5,
          FillStrokeClip = 6,
          Clip = 7,
      }

      public override string ToString()
      {
        // The doubled braces in the interpolated string emit literal braces, giving text such as
        // TextCharacter {'a' ...} with the rectangle's own ToString inside.
        return $"TextCharacter {{'{Character}' {Rectangle}}}";
      }

      /// <summary>
      /// Widens the box before the transform is applied, so the transform also acts on the
      /// widening; e.g. untransformed edges left 10, right 15 with delta 3 become left 10, right
      /// 18. The copy's flags are exactly ExtendedToRight, and flags set on this character are not
      /// carried over.
      /// </summary>
      public TextCharacter ExpandToRight(float delta)
      {
        // Rectangle.FromEdges takes its edges in the order left, right, top, bottom, as in every
        // call in this class.
        var untransformedRectangle = Rectangle.FromEdges(UntransformedRectangle.Left, UntransformedRectangle.Right + delta, UntransformedRectangle.Top, UntransformedRectangle.Bottom);
        return new TextCharacter(Character, FontSettings, UntransformedOrigin, untransformedRectangle, Transform, RotationGroup, Index, (ushort)MetaFlag.ExtendedToRight);
      }

      public TextCharacter RewriteWithFlag(MetaFlag flag)
      {
        // Unlike UpdateWithFlag, this replaces the whole flag value on a copy and leaves this
        // instance unchanged.
        return new TextCharacter(Character, FontSettings, UntransformedOrigin, UntransformedRectangle, Transform, RotationGroup, Index, (ushort) flag);
      }

      public void UpdateWithFlag(MetaFlag flag)
      {
        // ORs the bit in, so earlier flags stay set; e.g. 0x01 then IsBulletPoint gives 0x81.
        MetaFlagValue |= (ushort) flag;
      }

      /// <summary>
      /// Builds a copy that fills the gap after previous, measured in already-transformed
      /// coordinates; because the result uses the identity transform, its untransformed and
      /// transformed rectangles coincide. Rotation group is reset to 0 and the flags become exactly
      /// ExtendedToRightAndLeft.
      /// </summary>
      public TextCharacter ExpandToRightAndLeft(TextCharacter previous, TextCharacter next)
      {
        var expandedWidthCharacterWidth = previous.Rectangle.HorizontalDistanceTo(next.Rectangle);
        // Needed to ensure that glyph overlap calculations in page text handling work.
        var transform = AffineTransform.Identity;
        // Takes the smaller Top of the two neighbours, while Bottom comes from previous alone.
        var top = Math.Min(previous.Rectangle.Top, next.Rectangle.Top);
        var bottom = previous.Rectangle.Bottom;
        var left = previous.Rectangle.Right;
        // Width is whatever previous.Rectangle.HorizontalDistanceTo(next.Rectangle) returns; e.g.
        // previous right 20 and a distance of 5 give left 20, right 25.
        var right = previous.Rectangle.Right + expandedWidthCharacterWidth;

        var rectangle = Rectangle.FromEdges(left, right, top, bottom);

        // The origin sits on the new left edge with its Y copied from previous's transformed
        // Origin.
        var origin = new Point(left, previous.Origin.Y);

        return new TextCharacter(Character, FontSettings, origin, rectangle, transform, 0, Index, (ushort)MetaFlag.ExtendedToRightAndLeft);
      }

      /// <summary>
      /// Keeps this character's transformed horizontal extent but takes Top, Bottom and origin Y
      /// from reference; the copy has the identity transform, rotation group 0, and flags set to
      /// exactly ExtendedToRightAndLeft.
      /// </summary>
      public TextCharacter RestoreLineYFrom(TextCharacter reference)
      {
        var top = reference.Rectangle.Top;
        var bottom = reference.Rectangle.Bottom;

        var left = Rectangle.Left;
        var right = Rectangle.Right;

        var rectangle = Rectangle.FromEdges(left, right, top, bottom);

        // Origin.X here is the transformed X, which the identity transform keeps unchanged in the
        // copy.
        var origin = new Point(Origin.X, reference.Origin.Y);

        return new TextCharacter(Character, FontSettings, origin, rectangle, AffineTransform.Identity, 0, Index, (ushort)MetaFlag.ExtendedToRightAndLeft);
      }

      /// <summary>
      /// Each member is a distinct single bit, so flags combine with OR; the largest, 0x1000, fits
      /// in the ushort casts used above. The Bit numbers in the comments count from 1. Bits from
      /// 0x100 up have no Is property and are read only through MetaFlagValue.
      /// </summary>
      public enum MetaFlag // Tested flag agreement with PageText
      {
          IsTrailingSpace = 0x01,
          IsInsideLineFrag = 0x02,      // Bit 2
          IsBetweenLineFrags = 0x04,    // Bit 3 = Is before EOL but not at EOL
          ExtendedToRightAndLeft = 0x08,// Bit 4
          IsTrailingHyphen = 0x10,      // Bit 5 
          ExtendedToRight = 0x20,       // Bit 6 
          IsIgnoredWhitespace = 0x40,   // Bit 7 
          IsBulletPoint = 0x80,         // Bit 8
          IsTrailingWhitespace = 0x100, // Bit 9
          IsAddedTab = 0x200,           // Bit 10
          IsIsolatedHyphen = 0x400,     // Bit 11
          IsAddedWhitespace = 0x800,    // Bit 12
          Incorrect = 0x1000,           // Bit 13
      }
    }

    /// <summary>
    /// Splits a page's objects by kind into four read-only collections, each exposing Count, an
    /// indexer and enumeration.
    /// </summary>
    public abstract class Content
    {
      public abstract class PageObject
      {
        public abstract Rectangle Bounds { get; }
      }

      public abstract class PathObject : PageObject
      {
        public abstract Path RawUntransformedPath { get; }
        public abstract Path Path { get; }
        public abstract AffineTransform Transform { get; }
      }

      public abstract class ImageObject : PageObject
      {
        public abstract AffineTransform Transform { get; }
        public abstract BlendMode BlendMode { get; }
        public abstract BitmapRenderingData GetContentAsBitmap();
      }

      public abstract class TextElement : PageObject
      {
        public abstract AffineTransform Transform { get; }
        public abstract BlendMode BlendMode { get; }
      }

      /// <summary>
      /// Pairs a path with the transform to use when it is added through PathObjectCollection.Add.
      /// </summary>
      public struct PathAndTransform
      {
        public readonly Path Path;
        public readonly AffineTransform Transform;

        public PathAndTransform(Path path, AffineTransform transform)
        {
          Path = path;
          Transform = transform;
        }
      }

      /// <summary>
      /// As with PageCollection, the params overloads call AsEnumerable so they reach the abstract
      /// sequence overloads instead of calling themselves; each Add returns the path objects it
      /// created.
      /// </summary>
      public abstract class PathObjectCollection : IReadOnlyList<PathObject>
      {
        public abstract int Count { get; }
        public abstract PathObject this[int index] { get; }

        public IEnumerable<PathObject> Add(params Path[] paths)
        {
          return Add(paths.AsEnumerable());
        }

        public abstract IEnumerable<PathObject> Add(IEnumerable<Path> paths);

        public IEnumerable<PathObject> Add(params PathAndTransform[] pathsAndTransforms)
        {
          return Add(pathsAndTransforms.AsEnumerable());
        }

        public abstract IEnumerable<PathObject> Add(IEnumerable<PathAndTransform> pathsAndTransforms);

        public abstract IEnumerator<PathObject> GetEnumerator();

        IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
      }

      public abstract class ImageObjectCollection : IReadOnlyList<ImageObject>
      {
        public abstract int Count { get; }
        public abstract ImageObject this[int index] { get; }
        public abstract IEnumerator<ImageObject> GetEnumerator();

        IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
      }

      public abstract class TextElementCollection : IReadOnlyList<TextElement>
      {
        public abstract int Count { get; }
        public abstract TextElement this[int index] { get; }
        public abstract IEnumerator<TextElement> GetEnumerator();

        IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
      }

      public abstract class OtherPageObjectsCollection : IReadOnlyList<PageObject>
      {
        public abstract int Count { get; }
        public abstract PageObject this[int index] { get; }
        public abstract IEnumerator<PageObject> GetEnumerator();

        IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
      }

      public abstract PathObjectCollection PathObjects { get; }
      public abstract ImageObjectCollection ImageObjects { get; }
      public abstract TextElementCollection TextElements { get; }
      public abstract OtherPageObjectsCollection OtherPageObjects { get; }
    }

    /// <summary>
    /// The parent passed to the base constructor ties the page's locking and disposal to another
    /// LockableDisposableBase; with the constructor internal, only this assembly can subclass Page.
    /// </summary>
    public abstract class Page : LockableDisposableBase
    {
      public abstract PDFiumDocument Document { get; }

      /// <summary>
      /// The size of the page in Lornetec coordinates.
      ///
      /// This accounts for any page rotation, so it is equally the size of the page before
      /// and after rotation has been applied.
      /// </summary>
      public abstract Size PageSize { get; }

      /// <summary>
      /// The size of the page in the PDFium coordinates. PDFium doesn't recognize page
      /// rotation in the page size, so this will account for how rotation has been
      /// applied arbitrarily.
      ///
      /// Do not use this. Use PageSize instead, because it accounts for page rotation.
      /// </summary>
      public abstract Size RawUnrotatedPageSize { get; }

      /// <summary>
      /// The pageIndex zero-based page index. It is the same as the index parameter passed
      /// to FPDF_LoadPage
      /// </summary>
      public abstract int PageIndex { get; }

      /// <summary>
      /// An explicit string page label as given by an optional /PageLabel in the PDF dictionary.
      /// Null if PDFium can't find the variable.
      /// </summary>
      public abstract string PageLabel { get; }

      public abstract PageRotation PageRotation { get; set; }
      public abstract AffineTransform PageRotationTransform { get; }

      // Stored in PDF coordinates / units (PDFium)
      public abstract Rectangle MediaBox { get; set; }
      public abstract Rectangle CropBox { get; set; }

      public abstract IReadOnlyList<TextCharacter> TextCharacters { get; }
      public abstract int CountNonWhitespaceCharacters(int limit);

      public abstract Content Content { get; }

      public abstract IReadOnlyList<Bookmark> Bookmarks { get; }

      public abstract BitmapRenderingData GetBitmapSourceRenderingData(
        int widthPixels, int heightPixels,
        RenderingFlags renderingFlags = RenderingFlags.OptimizeTextForLCDDisplay,
        PageRotation pageRotation = PageRotation.NoRotation);

      public abstract void RenderToBitmap(BitmapRenderingParams bitmapRenderingParams);
      public abstract void RenderToGraphics(GraphicsRenderingParams graphicsRenderingParams);

      public abstract void Flush();
      public abstract void Revert();

      public abstract int AnnotationCount { get; }

      public abstract void AnnotateRectangle(Rectangle rectangle, Color color, string label);
      public abstract void AnnotateTriangle(Point @base, int size, int strokeWidth, Color color, string text);

      public abstract void IsolateGraphicState();

      public abstract AffineTransform ToLornetecCoordinates { get; }

      /// <summary>
      /// Only code in this assembly can create page subclasses.
      /// </summary>
      internal Page(LockableDisposableBase parentDisposableObject) : base(parentDisposableObject)
      {
      }
    }

    /// <summary>
    /// Immutable; the Location produced by GetBookmark is already converted to Lornetec coordinates
    /// for the page at PageIndex.
    /// </summary>
    public class Bookmark
    {
      public string Title { get; }
      public int PageIndex { get; }
      public Point Location { get; }

      public Bookmark(string title, int pageIndex, Point location)
      {
        Title = title;
        PageIndex = pageIndex;
        Location = location;
      }
    }

    /// <summary>
    /// Groups the document's top-level bookmarks by destination page and builds the groups only
    /// when the indexer is first used.
    /// </summary>
    private class PerPageBookmarkAccess
    {
      private readonly API.HFPDFDocument Handle;
      private readonly PDFiumDocument Document;
      private readonly int PageCount;

      // Lazy, only created on demand.
      private List<Bookmark>[] BookmarksByPage = null;

      public PerPageBookmarkAccess(API.HFPDFDocument handle, PDFiumDocument document)
      {
        Handle = handle;
        Document = document;
        // The count is captured once; pages added or removed afterwards are not reflected in the
        // range check or in the lists.
        PageCount = Document.Pages.Count;
      }

      public IReadOnlyList<Bookmark> this[int index]
      {
        get
        {
          // Validates before the lazy build, so an out-of-range index throws without loading any
          // bookmarks.
          if (index < 0 || PageCount <= index)
          {
            throw new ArgumentOutOfRangeException("index");
          }
          // The lists are built once, on the first valid access, and reused for every later index.
          if (BookmarksByPage == null)
          {
            BookmarksByPage = CreateBookmarksByPage();
          }
          // AsReadOnly wraps the cached list so callers cannot alter the shared per-page list.
          return BookmarksByPage[index].AsReadOnly();
        }
      }

      /// <summary>
      /// Starts from one empty list per page (three pages give three empty lists), then walks the
      /// root's first child and its siblings; only that first level is visited, and bookmarks
      /// without an X and Y location are skipped.
      /// </summary>
      private List<Bookmark>[] CreateBookmarksByPage()
      {
        var result = Enumerable.Range(0, PageCount).Select(_ => new List<Bookmark>()).ToArray();

        var current = API.FPDFBookmark_GetFirstChild(Handle);
        while (!current.IsInvalid)
        {
          var bookmark = GetBookmark(current);
          if (bookmark != null)
          {
            result[bookmark.PageIndex].Add(bookmark);
          }

          // The loop ends when the sibling handle reports IsInvalid.
          current = API.FPDFBookmark_GetNextSibling(Handle, current);
        }

        return result;
      }

      /// <summary>
      /// Returns null when the destination lacks an X or a Y value, which drops the bookmark; the
      /// zoom value is read but not used.
      /// </summary>
      private Bookmark GetBookmark(API.HFPDFBookmark bookmark)
      {
        string title = API.FPDFBookmark_GetTitle(bookmark);
        API.HFPDFDest destination = API.FPDFBookmark_GetDest(Handle, bookmark);
        int pageIndex = API.FPDFDest_GetDestPageIndex(Handle, destination);
        int hasXValue, hasYValue, hasZoomValue;
        float pdfX, pdfY, zoom;
        API.FPDFDest_GetLocationInPage(destination, out hasXValue, out hasYValue, out hasZoomValue, out pdfX, out pdfY, out zoom);
        if (hasXValue == 0 || hasYValue == 0)
        {
          return null;
        }
        // The destination is in PDF page units, so the page's own ToLornetecCoordinates is
        // applied; that transform accounts for the page's rotation and box, so the same PDF point
        // lands differently on different pages.
        var lornetecLocation = Document.Pages[pageIndex].ToLornetecCoordinates * new Point(pdfX, pdfY);
        return new Bookmark(title, pageIndex, lornetecLocation);
      }
    }

    /// <summary>
    /// Each property registers its resource on first read and returns the same instance afterwards,
    /// so the order of first reads sets the registration order.
    /// </summary>
    private class AutodisposeResources : ResourceManager
    {
      public AutodisposeResources()
        : base(null)
      {
      }

      public Resource Doc_FPDF
      {
        get { return Priv_Resource0 ?? (Priv_Resource0 = RegisterResource()); }
      }

      private Resource Priv_Resource0;

      public Resource DocStream
      {
        get { return Priv_Resource1 ?? (Priv_Resource1 = RegisterResource()); }
      }

      private Resource Priv_Resource1;
    }

    /// <summary>
    /// Catching this abstract base handles every subclass below; each subclass fixes its message
    /// and keeps the triggering exception as InnerException.
    /// </summary>
    public abstract class MethodFailedException : Exception
    {
      protected MethodFailedException(string message, Exception innerException)
        : base(message, innerException)
      {
      }
    }

    public class InvalidPasswordException : MethodFailedException
    {
      public InvalidPasswordException(Exception innerException)
        : base("The document is password-protected, and the given password (if any) was invalid.", innerException)
      {
      }
    }

    public class IOFailureException : MethodFailedException
    {
      public IOFailureException(Exception innerException)
        : base("An IO error occurred trying to read or write document content.", innerException)
      {
      }
    }

    public class ContentUnreadableException : MethodFailedException
    {
      public ContentUnreadableException(Exception innerException)
        : base("Unable to read the document. The file is probably corrupt.", innerException)
      {
      }
    }

    public class UnknownErrorException : MethodFailedException
    {
      public UnknownErrorException(Exception innerException) : base("An unknown error occurred in a PDFium method call.", innerException)
      {
      }

      /// <summary>
      /// Appends the stack trace and the inner exception's text; string concatenation turns a null
      /// InnerException into an empty string rather than throwing.
      /// </summary>
      public override string ToString()
      {
        return Message + Environment.NewLine + StackTrace + Environment.NewLine + "INNER EXCEPTION:" + Environment.NewLine + InnerException;
      }
    }

    /// <summary>
    /// Private, so outside callers see it only as an UnknownErrorException; its constructor accepts
    /// only an ArgumentOutOfRangeException as the inner exception.
    /// </summary>
    private class ArgumentOutOfRangeUnknownErrorException : UnknownErrorException
    {
      public ArgumentOutOfRangeUnknownErrorException(ArgumentOutOfRangeException innerException) : base(innerException)
      { }
    }

    public partial class FontDescriptor : IEquatable<FontDescriptor>
    {
      /// <summary>
      /// These fields are readonly, so a descriptor's values are fixed once constructed, and the
      /// properties below return them directly.
      /// </summary>
      private readonly int fontId;
      private readonly string fontName;
      private readonly string fontFamily;
      private readonly int ascent;
      private readonly int descent;

      private readonly bool isBold;
      private readonly bool isItalic;
      private readonly bool isFixedPitch;
      private readonly bool isSymbolic;

      private static Dictionary<string, string> fontNameSubstitutions;

      private static readonly int[] standardFontIds;
      public int FontId { get { return fontId; } }
      public string FontName { get { return fontName; } }
      public string FontFamily { get { return fontFamily; } }
      public int Ascent { get { return ascent; } }
      public int Descent { get { return descent; } }
      public bool IsBold { get { return isBold; } }
    }
  }
}
