using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using Aspose.Slides;
using Lornetec.Pptx.ChangeList;
using Lornetec.Pptx.ChangeList.Events;
using Lornetec.Pptx.Redline.Comparison.Table;
using Lornetec.Pptx.Redline.Extensions;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.Pptx.Redline.Comparison
{
    /// <summary>
    /// Marks each aligned shape pair on the right-hand (result) slide as unchanged, inserted,
    /// deleted or moved. All events are recorded in the registry.
    /// </summary>
    public class ShapesComparer
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ShapesComparer));
        
        private readonly PowerPointRedlineConfig config;
        private readonly AutoShapeComparer shapeComparer;
        private readonly TableComparer tableComparer;
        private readonly ShapesFilter shapesFilter;

        public ShapesComparer(PowerPointRedlineConfig config)
        {
            this.config = config;
            shapeComparer = new AutoShapeComparer(config);
            tableComparer = new TableComparer(config);
            shapesFilter = new ShapesFilter(this.config);
        }

        public SlideCompareStatistics Compare(IShapeCollection leftCollection, IShapeCollection rightResultCollection, ISlideEventRegistry registry)
        {
            var stopwatch = Stopwatch.StartNew();
            // Filtering is applied to both sides before alignment. Shapes it removes are never
            // compared or marked.
            var leftShapes = shapesFilter.Filter(leftCollection).ToList();
            var rightShapes = shapesFilter.Filter(rightResultCollection).ToList();
            
            // The pairs arrive sorted by z-order. CompareAlignedShapes relies on that order when
            // it places the clones of deleted shapes.
            var alignedShapes = ShapesAligner.Align(leftShapes, rightShapes).ToList();
            
            Log.Debug($"Aligning Shapes: {stopwatch.ElapsedMilliseconds}ms");
            
            // Restart the stopwatch
            stopwatch.Restart();
            
            var stats = CompareAlignedShapes(rightResultCollection, alignedShapes, registry);
            
            return stats;
        }
        
        private SlideCompareStatistics CompareAlignedShapes(IShapeCollection rightResultCollection, List<(IShape? left, IShape? right)> alignedShapes, ISlideEventRegistry registry)
        {
            var stopwatch = Stopwatch.StartNew();
            
            int sameCount = 0, insertedCount = 0, deletedCount = 0;

            foreach (var (left, right) in alignedShapes)
            {
                // This counts every pair processed so far, which is the slot the next item
                // occupies in the result order. Deleted clones are inserted at this index so they
                // stay between their neighbours.
                var index = sameCount + insertedCount + deletedCount;

                switch (left, right)
                {
                    // left and right both shapes, align them
                    case ({ } l, { } r):
                        AlignShapes(l, r, registry);
                        sameCount++;
                        break;
                    // insert at proper index if right only
                    case (null, { } r):
                        InsertShape(r, registry);
                        insertedCount++;
                        break;
                    // clone at the current index and mark as deleted if left only
                    case ({ } l, null):
                        // Only deleted shapes change the right collection. Inserted and matched
                        // shapes are already there and are only formatted in place.
                        AppendShape(rightResultCollection, l, index, registry);
                        deletedCount++;
                        break;
                }
            }
            
            Log.Debug($"Comparing Shapes: {stopwatch.ElapsedMilliseconds}ms");

            return new SlideCompareStatistics(insertedCount, deletedCount, sameCount);
        }

        private void InsertShape(IShape rightShape, ISlideEventRegistry registry)
        {
            rightShape.FormatText(config.MarkupSettings.TextInsertion);
            rightShape.Colourize(config.MarkupSettings.TextInsertion.TextColor);
            registry.Add(rightShape, EditEvent.Revision.Insert);
        }

        private void AppendShape(IShapeCollection resultCollection, IShape leftShape, int index, ISlideEventRegistry registry)
        {
            // Clone the shape and insert it at the right index, and ensure the position and size are maintained.
            // This has to be done by indices, because clones going to the same ZIndex can invert the order.
            var deletedShape = resultCollection.InsertClone(index, leftShape, leftShape.X, leftShape.Y, leftShape.Width, leftShape.Height);
            deletedShape.Rotation = leftShape.Rotation;
            
            // Also remove the placeholder from the shape, its not very useful here
            // and this ensures the "Refresh" operation won't re-position the shape again.
            // ReSharper disable once MergeIntoLogicalPattern
            if (deletedShape is IPictureFrame pic && deletedShape.Placeholder != null)
            {
                // The shape type needs to be overwritten so it won't reset its size
                if (pic.ShapeType == ShapeType.NotDefined)
                    pic.ShapeType = ShapeType.Rectangle;
                
                // The placeholder must go after the shape type is set. A picture with an undefined
                // shape type would otherwise reset its size.
                pic.RemovePlaceholder();
            }
            
            // Deleted shapes get the deletion text colour and format, just as inserted ones get
            // the insertion markup.
            deletedShape.Colourize(config.MarkupSettings.TextDeletion.TextColor);
            deletedShape.FormatText(config.MarkupSettings.TextDeletion);
            registry.Add(deletedShape, EditEvent.Revision.Delete);
        }

        private void AlignShapes(IShape left, IShape right, ISlideEventRegistry registry)
        {
            // Only continue matching on matching shapes
            if (left is IAutoShape leftAuto && right is IAutoShape rightAuto)
                shapeComparer.UpdateComparedAutoShape(leftAuto, rightAuto, registry);
            else if (left is ITable leftTable && right is ITable rightTable)
                tableComparer.Compare(leftTable, rightTable, registry);
            
            // The move check runs after content comparison for every matched pair, including
            // pictures and groups that have no content comparer.
            CompareShapeMove(right, left, registry);
        }

        private void CompareShapeMove(IShape right, IShape left, ISlideEventRegistry registry)
        {
           if (!config.ShowShapeMoves)
               return;
            
           // Shifts below the configured threshold are treated as no move, so small nudges produce
           // no arrow or move event.
           if (left.GetDistanceFrom(right) < config.ShapeMoveThreshold)
               return;

           // colourize in place
           right.Colourize(config.MarkupSettings.TextMoveTo.TextColor);

           // The arrow is drawn on the right shape's slide, from the old position to the new one.
           DrawConnector(left, right);
           
           registry.AddMove(left, right);
        }

        private void DrawConnector(IShape left, IShape right)
        {
            var (from, to) = GetConnectionPoints(left, right);
        
            // draw two small points at the start and end of where the arrow should be drawn
            // since the angle is known, just use that value and project it out a small distance to get
            // the point to draw the line to... then draw the conector
            var fromPoint = right.Slide.Shapes.AddAutoShape(ShapeType.NotDefined, from.button, from.right, 0, 0);
            // These zero-size hidden shapes exist only to anchor the connector ends. They stay on
            // the slide as part of the result.
            fromPoint.Hidden = true;
            var toPoint = right.Slide.Shapes.AddAutoShape(ShapeType.NotDefined, to.button, to.right, 0, 0);
            toPoint.Hidden = true;

            // value doesn't matter here as the connectors just need to end/start at the point
            var shape = right.Slide.Shapes.AddConnector(ShapeType.StraightConnector1, 0, 0, 0, 0);
            shape.StartShapeConnectedTo = fromPoint;
            shape.EndShapeConnectedTo = toPoint;
            shape.LineFormat.FillFormat.FillType = FillType.Solid;
            // If no move colour is configured, the arrow falls back to black. Either way it is
            // drawn at 70% opacity.
            shape.LineFormat.FillFormat.SolidFillColor.Color = (config.MarkupSettings.TextMoveTo.TextColor ?? Color.Black).WithAlpha(0.7);
            shape.LineFormat.BeginArrowheadStyle = LineArrowheadStyle.Oval;
            shape.LineFormat.BeginArrowheadWidth = LineArrowheadWidth.Narrow;
            shape.LineFormat.BeginArrowheadLength = LineArrowheadLength.Short;
            shape.LineFormat.EndArrowheadStyle = LineArrowheadStyle.Stealth;
            shape.LineFormat.DashStyle = LineDashStyle.SystemDot;
            shape.LineFormat.Width = 1.5;
        }

        private static ((float button, float right) from, (float button, float right) to) GetConnectionPoints(IShape left, IShape right)
        {
            // Both ends use the same delta, so each shape picks the side of its frame that faces
            // the other.
            var delta = (x: right.X - left.X, y: right.Y - left.Y);
            
            return (
                ProjectPoint(left, delta),
                ProjectPoint(right, delta));

            static (float button, float right) ProjectPoint(IShape shape, (float x, float y) delta)
            {
                // snap to a quadrant. Angles are organized as the useful parts of a sine wave, except flipped so y is negative
                var angle = Math.Atan2(delta.x, delta.y) / Math.PI;
                // right
                var right = angle switch
                {
                    > 0.125 and < 0.875 => shape.Frame.Rectangle.Left,
                    > -0.875 and < -0.125 => shape.Frame.Rectangle.Right,
                    _ => shape.Frame.Rectangle.Left + shape.Frame.Rectangle.Width / 2
                };

                // button
                var button = Math.Abs(angle) switch
                {
                    < 0.375 => shape.Frame.Rectangle.Top,
                    > 0.625 => shape.Frame.Rectangle.Bottom,
                    _ => shape.Frame.Rectangle.Top + shape.Frame.Rectangle.Height / 2
                };
                
                return (right, button);
            }
        }
    }
}
