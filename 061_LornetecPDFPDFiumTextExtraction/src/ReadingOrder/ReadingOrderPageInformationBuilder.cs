/*
 * Gathers a page's layout evidence into a ReadingOrderPageInformation. Text block fragments,
 * horizontal and vertical line obstacles and image bounds are all turned into BlockOrObstacle
 * rectangles. Gutters are found among those rectangles, and an XY cut is then run over the
 * rectangles plus the gutters. Tables are fetched separately from the TablesResolver by side and
 * page. GuttersPrepared is raised while gutters are identified, only when the config includes
 * gutters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.Obstacles;
using Lornetec.PDF.PDFiumTextExtraction.TablesInfo;
using Lornetec.PDF.PDFiumTextExtraction.TextExtraction.Segmentation;
using static Lornetec.PDF.PDFium.PDFiumDocument;
using static Lornetec.PDF.PDFium.PDFiumDocument.Content;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder
{
    public class ReadingOrderPageInformationBuilder
    {
        private readonly TextExtractionConfig _textExtractionConfig;
        private readonly TablesResolver _tablesResolver;
        public event EventHandler<GuttersPreparedEventArgs> GuttersPrepared;

        public ReadingOrderPageInformationBuilder(TextExtractionConfig textExtractionConfig, 
            TablesResolver tablesResolver)
        {
            _textExtractionConfig = textExtractionConfig;
            _tablesResolver = tablesResolver;
        }

        public ReadingOrderPageInformation Build(IEnumerable<BlockFragment> blockFragments, Rectangle pageBounds,
            HorizontalAndVerticalObstacles obstacles, ImageObjectCollection imageObjects,
            PDFMetadata pdfMetadata, int pageIndex, Side? side)
        {
            var blockObservations =
                blockFragments.Select(block => new BlockOrObstacle(block.Rectangle));
            // Line obstacles have no thickness, so each is widened by 0.5 on either side. A
            // horizontal line at Y=100 from X=10 to 200 becomes a rectangle spanning X 10–200 and
            // Y 99.5–100.5.
            var obstacleObservations =
                obstacles.HorizontalObstacles
                    .Select(
                        obst => Rectangle.FromEdges(obst.StartX, obst.EndX, obst.Y - 0.5, obst.Y + 0.5))
                    .Select(BlockOrObstacle.FromRectangle);
            // Vertical lines are widened the same way across X. One at X=50 becomes a rectangle
            // spanning X 49.5–50.5.
            var verticalObstacleObservations =
                obstacles.VerticalObstacles.Select(obst =>
                            Rectangle.FromEdges(obst.X - 0.5, obst.X + 0.5, obst.StartY, obst.EndY))
                    .Select(BlockOrObstacle.FromRectangle);

            var imageObstacleObservations =
                imageObjects.Select(img => new BlockOrObstacle(img.Bounds));

            // The list is materialised once because it feeds both gutter detection and the XY cut.
            var allRectangles = blockObservations
                .Concat(obstacleObservations)
                .Concat(verticalObstacleObservations)
                .Concat(imageObstacleObservations)
                .ToList();
            var guttersIdentified = IdentifyGutters(pageIndex, pageBounds, allRectangles);
            // The gutters are added to the cut input so they block the cut just as blocks and
            // obstacles do.
            var cuts = SegmentationTools.FastCoarseXYCut(pageBounds.Size,
                allRectangles.Concat(guttersIdentified.Select(BlockOrObstacle.FromRectangle)),
                item => item.Rectangle).Cuts.ToList();
            // Tables are looked up independently of the fragments and obstacles gathered above.
            var tables = _tablesResolver.GetTables(side, pageIndex);

            return new ReadingOrderPageInformation(pageBounds, tables, obstacles, guttersIdentified, cuts, pdfMetadata, pageIndex, side);
        }

        private List<Rectangle> IdentifyGutters(int pageIndex, Rectangle pageBounds, IEnumerable<BlockOrObstacle> blockOrObstacles)
        {
            var guttersIdentified =
                RectangleCover.IdentifyGutters(pageBounds, blockOrObstacles.Select(bobstacle => bobstacle.Rectangle));

            // The event is optional notification only, and the gutters are returned whatever this
            // setting is.
            if (_textExtractionConfig.IncludeGutters)
            {
                GuttersPrepared?.Invoke(this, new GuttersPreparedEventArgs(guttersIdentified, pageIndex));
            }

            return guttersIdentified.ToList();
        }
    }
}
