/*
 * Wraps a single rectangle in an immutable holder; the constructor and the static FromRectangle
 * factory build the same object.
 */
using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.PDFiumTextExtraction
{
    public class BlockOrObstacle
    {
        public Rectangle Rectangle { get; }
	
        public BlockOrObstacle(Rectangle rectangle)
        {
            Rectangle = rectangle;
        }

        public static BlockOrObstacle FromRectangle(Rectangle rectangle) => new BlockOrObstacle(rectangle);
    }
}
