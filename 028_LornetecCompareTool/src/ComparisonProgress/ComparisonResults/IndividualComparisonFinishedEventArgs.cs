/*
 * Event data for one finished comparison; the result must be set at initialization.
 */
using System;

namespace Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

public class IndividualComparisonFinishedEventArgs : EventArgs
{
   public required IComparisonResult ComparisonResult { get; init; }
}
