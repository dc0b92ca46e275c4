/*
 * Builds line shapes for revision marks in one document, using the style's colour and the vertical
 * anchor given at construction. Every public method starts from CreateLine, which scales the
 * height by 1.2. The default shape uses a fixed height of 12, which becomes 14.4. Margin placement
 * depends only on the style's mark side. Region placement uses the compatibility mode to choose
 * between character-relative and page-relative coordinates.
 */
using Aspose.Words;
using Aspose.Words.Drawing;
using Lornetec.Docx.Common.Settings;
using JetBrains.Annotations;
using System.Drawing;

namespace ShapeDrawing
{
   /// <summary>
   /// Generate shapes of any sizes on vertical lines.
   /// </summary>
   internal sealed class RevisionShapeFactory
   {
      private readonly Document _document;
      private readonly RedlineRevisedLineStyle _style;
      private readonly RelativeVerticalPosition _verticalPosition;
      private readonly int _compatibilityMode;

      public RevisionShapeFactory([NotNull] Document document, RedlineRevisedLineStyle style,
         RelativeVerticalPosition verticalPosition, int compatibilityMode)
      {
         _document = document;
         _style = style;
         _verticalPosition = verticalPosition;
         _compatibilityMode = compatibilityMode;
      }

      [NotNull]
      public Shape CreateDefaultShape()
      {
         // Used when no layout region is known, so the height cannot come from the text.
         Shape shape = CreateLine(12f);
         return PlaceInMargin(shape);
      }

      [NotNull]
      public Shape CreateShapeForBounds(RectangleF bounds)
      {
         // Only the height of the bounds is used; the vertical offset is left at its default
         // relative to the anchor.
         Shape shape = CreateLine(bounds.Height);
         return PlaceInMargin(shape);
      }

      [NotNull]
      public Shape CreateShapeAtRegion(RectangleF bounds)
      {
         Shape shape = CreateLine(bounds.Height);
         // Mode 15 or later anchors to the character and line; older modes anchor to the page and
         // use bounds.Top.
         return IsWord2013OrLater() ? PositionRelativeToCharacter(shape, bounds) : PositionRelativeToPage(shape, bounds);
      }

      //15 = WORD_2013
      private bool IsWord2013OrLater() => _compatibilityMode >= 15;

      [NotNull]
      private Shape CreateLine(float height)
      {
         var shape = new Shape(_document, ShapeType.Line);
         shape.Height = height * 1.2f; //Multiplied to make marks taller and more consistent with Microsoft Word.

         // The positioning methods for regions replace this anchor with Line or Page.
         shape.RelativeVerticalPosition = _verticalPosition;
         shape.StrokeColor = _style.LineColor;
         shape.StrokeWeight = 1.5; //value guessed from experimentation with Word

         shape.AllowOverlap = true;
         shape.WrapType = WrapType.None;
         return shape;
      }

      [NotNull]
      private Shape PlaceInMargin([NotNull] Shape shape)
      {
         var reversed = _style.Mark == WordMarkupRevisedLineMark.Left;
         shape.Left = reversed ? 30 : -30;
         shape.RelativeHorizontalPosition = reversed ? RelativeHorizontalPosition.LeftMargin : RelativeHorizontalPosition.RightMargin;
         return shape;
      }

      [NotNull]
      private static Shape PositionRelativeToCharacter([NotNull] Shape shape, RectangleF bounds)
      {
         shape.RelativeHorizontalPosition = RelativeHorizontalPosition.Character;
         shape.RelativeVerticalPosition = RelativeVerticalPosition.Line;
         // Subtracting the region's left edge moves the line left of the anchoring character.
         // Example: bounds.Left 72 gives Left -42.
         shape.Left = 30 - bounds.Left;
         shape.IsLayoutInCell = false;
         return shape;
      }

      [NotNull]
      private static Shape PositionRelativeToPage([NotNull] Shape shape, RectangleF bounds)
      {
         shape.RelativeHorizontalPosition = RelativeHorizontalPosition.Page;
         shape.RelativeVerticalPosition = RelativeVerticalPosition.Page;
         shape.Left = 30;
         shape.Top = bounds.Top;
         // Only the height is given here, so with zero width the line stays vertical.
         shape.Width = 0;
         shape.IsLayoutInCell = false;
         return shape;
      }
   }
}
