/*
 * Keeps only the shapes whose kind is switched on in the config and drops the rest, so each
 * comparison feature can be turned off per shape type.
 */
using Aspose.Slides;
using Aspose.Slides.Charts;
using Aspose.Slides.SmartArt;

namespace Lornetec.Pptx.Redline.Comparison
{
    public class ShapesFilter
    {
        private readonly PowerPointRedlineConfig _config;

        public ShapesFilter(PowerPointRedlineConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// Switch arms are tested in order, so a shape that implements several interfaces takes the
        /// first matching flag, and any unlisted kind always passes.
        /// </summary>
        public IEnumerable<IShape> Filter(IShapeCollection collection) =>
            collection.Where(shape => shape switch
            {
                IAutoShape => _config.CompareText,
                IGroupShape => _config.CompareGroupedShapes,
                ITable => _config.CompareTables,
                IChart => _config.CompareCharts,
                IPictureFrame => _config.CompareImages,
                ISmartArtShape or ISmartArt => _config.CompareSmartArt,
                _ => true
            });
    }
}
