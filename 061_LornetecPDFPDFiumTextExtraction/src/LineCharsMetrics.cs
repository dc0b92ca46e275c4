/*
 * Holds an immutable pair of line measurements, an average space width and a letter-based
 * space-insertion threshold, both fixed when constructed.
 */
namespace Lornetec.PDF.PDFiumTextExtraction
{
	public class LineCharsMetrics
	{
		readonly double _averageSpaceWidth;

		readonly double _spaceInsertThresholdFromLetters;

		public double AverageSpaceWidth => _averageSpaceWidth;
		public double SpaceInsertThresholdFromLetters => _spaceInsertThresholdFromLetters;

		public LineCharsMetrics(double averageSpaceWidth, double spaceInsertThresholdFromLetters)
		{
			_averageSpaceWidth = averageSpaceWidth;
			_spaceInsertThresholdFromLetters = spaceInsertThresholdFromLetters;
		}
	}
}
