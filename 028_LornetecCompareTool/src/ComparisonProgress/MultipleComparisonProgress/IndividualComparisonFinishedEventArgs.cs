/*
 * Event data carrying one finished comparison's result, which must be set when constructed.
 */
using System;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;

public class IndividualComparisonFinishedEventArgs : EventArgs
{
    public required IComparisonResult ComparisonResult { get; init; }
}
