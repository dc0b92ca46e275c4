/*
 * Maps presentation change events to change-list DTO values: revision kinds to operation types,
 * events to content types and regions, plus helpers on text portions. Each mapping switch throws
 * ArgumentOutOfRangeException for any case it does not list, so a new event kind fails here until
 * a branch is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Slides;
using Lornetec.Pptx.ChangeList.Events;
using System.Drawing;
using Aspose.Slides.Export;
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Utilities.NetStandard.Chars.Alphabets;
using Region = Lornetec.Docx.ChangeList.Models.Primitives.Region;

namespace Lornetec.Pptx.ChangeList.DTO
{
    static class DtoExtensions
    {
        /// <summary>
        /// Maps each revision one-to-one onto the Docx model's OperationType, where Insert becomes
        /// Insertion and Delete becomes Deletion.
        /// </summary>
        public static OperationType ToOperationType(this EditEvent.Revision rev)
        {
            switch (rev)
            {
                case EditEvent.Revision.Match:
                    return OperationType.Match;
                case EditEvent.Revision.Insert:
                    return OperationType.Insertion;
                case EditEvent.Revision.Delete:
                    return OperationType.Deletion;
                case EditEvent.Revision.Replacement:
                    return OperationType.Replacement;
                case EditEvent.Revision.MoveFrom:
                    return OperationType.MoveFrom;
                case EditEvent.Revision.MoveTo:
                    return OperationType.MoveTo;
                default:
                    throw new ArgumentOutOfRangeException(nameof(rev));
            }
        }

        /// <summary>
        /// Only slide changes are mapped; any other presentation event throws, and so does null,
        /// because a type pattern never matches null.
        /// </summary>
        public static ContentType ToContentType(this PresentationEvent pe)
        {
            switch (pe)
            {
                case PresentationEvent.SlideChange _:
                    return ContentType.Slide;
                default:
                    throw new ArgumentOutOfRangeException(nameof(pe));
            }
        }

        public static ContentType ToContentType(this SlideEvent se)
        {
            switch (se)
            {
                case SlideEvent.TextChange p:
                    // A text change reports as Symbol only when IsSymbol holds for its portion;
                    // otherwise it reports as Text.
                    return p.Portion.IsSymbol() ? ContentType.Symbol : ContentType.Text;
                case SlideEvent.ParagraphChange _:
                    return ContentType.Text;
                // Marker changes and marker delete/insert events both report as Numbering.
                case SlideEvent.MarkerChange _:
                    return ContentType.Numbering;
                case SlideEvent.MarkerDelIns _:
                    return ContentType.Numbering;
                case SlideEvent.TableChange _:
                    return ContentType.Table;
                case SlideEvent.CellChange _:
                    return ContentType.TableCell;
                case SlideEvent.RowChange _:
                    return ContentType.TableRow;
                case SlideEvent.ColChange _:
                    return ContentType.TableColumn;
                case SlideEvent.ChartChange _:
                    return ContentType.Chart;
                // A shape change and both halves of a shape move all report as Shape, so the
                // content type alone cannot tell a move from an edit.
                case SlideEvent.ShapeChange _:
                    return ContentType.Shape;
                case SlideEvent.ShapeMoveFrom _:
                    return ContentType.Shape;
                case SlideEvent.ShapeMoveTo _:
                    return ContentType.Shape;
                default:
                    throw new ArgumentOutOfRangeException(nameof(se));
            }
        }

        /// <summary>
        /// Returns a single region keyed by the changed slide's own id, holding the rectangle the
        /// slide change computes through GetRect.
        /// </summary>
        public static IReadOnlyList<Region> ToRegions(this PresentationEvent pe)
        {
            Region
                region;
            switch (pe)
            {
                case PresentationEvent.SlideChange p:
                    region = Region.From(p.Id.Id, new[] {p.GetRect()});
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(pe));
            }
            ;
            return new[] {region};
        }
        
        /// <remarks>
        /// Since we are modeling <em>and</em> sending an "effective ChangeList" then we
        /// should technically just reset the rectangles for all "effective" changes to the
        /// slide <b>but</b> otherwise use the original slide rectangle...
        /// </remarks>
        public static IReadOnlyList<Region> ToRegions(this SlideEvent se, SlideId slide)
        {
            // Each slide event yields exactly one region on the given slide, built from the
            // event's own rectangle.
            var region = Region.From(slide.Id, new[] {se.Rect});
            return new[] {region};
        }
        
        
        public static bool IsSymbol(this PortionRef portion)
        {
            // Needs a symbol font and every character of the text inside PrivateUseArea; because
            // All is true for an empty sequence, an empty portion that has a symbol font counts as
            // a symbol.
            return portion.Portion.PortionFormat.SymbolFont != null && portion.Text.All(PrivateUseArea.Contains);    
        }

        public static string GetSymbolFont(this PortionRef portion)
        {
            // Yields null when the portion has no symbol font.
            return portion.Portion.PortionFormat.SymbolFont?.FontName;
        }
        
        public static string GetEffectiveText(this IPortion portion)
        {
            // The effective format resolves inherited formatting, so all-caps set on a parent
            // style is honoured too.
            var effectiveData = portion.PortionFormat.GetEffective();
            var textContents = portion.Text;
            // With all-caps in effect, "Total" comes back as "TOTAL"; null effective data or any
            // other cap type returns the text unchanged.
            return effectiveData?.TextCapType == TextCapType.All
                ? textContents.ToUpperInvariant()
                : textContents;
        }
    }
}
