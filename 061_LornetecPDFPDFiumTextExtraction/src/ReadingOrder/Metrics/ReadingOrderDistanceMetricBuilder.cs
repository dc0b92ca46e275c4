/*
 * Holds the reading-order settings and collaborators shared across pages and combines them with
 * per-page inputs into a ReadingOrderDistanceMetric. Every field is set once in the constructor,
 * so each Build call creates a new metric from the same dependencies and one builder can serve
 * many pages.
 */
using Lornetec.PDF.Common;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Metrics;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Metrics;

#nullable enable

public class ReadingOrderDistanceMetricBuilder
{
	private readonly ReadingOrderParameters readingOrderParameters;
	private readonly BarriersBuilder barriersBuilder;
	private readonly ComparisonContext comparisonContext;
	private readonly RegionsBoundingBoxesProvider regionsBoundingBoxesProvider;

	public ReadingOrderDistanceMetricBuilder(
		ReadingOrderParameters readingOrderParameters,
		RegionsBoundingBoxesProvider regionsBoundingBoxesProvider,
		BarriersBuilder barriersBuilder,
		ComparisonContext comparisonContext)
	{
		this.readingOrderParameters = readingOrderParameters;
		this.regionsBoundingBoxesProvider = regionsBoundingBoxesProvider;
		this.barriersBuilder = barriersBuilder;
		this.comparisonContext = comparisonContext;
	}

	/// <summary>
	/// The page information, all bounds and the bounds that carry text come from the caller. The
	/// four stored dependencies are passed through unchanged.
	/// </summary>
	public ReadingOrderDistanceMetric Build(
		ReadingOrderPageInformation pageInformation,
		Common.Primitives.Rectangle[] bounds,
		IReadOnlyList<ReadingOrderBound> boundsWithText)
	{
		return new ReadingOrderDistanceMetric(
					  pageInformation,
					  bounds,
					  boundsWithText,
					  this.readingOrderParameters,
					  this.regionsBoundingBoxesProvider,
					  this.barriersBuilder,
					  this.comparisonContext);
	}
}
