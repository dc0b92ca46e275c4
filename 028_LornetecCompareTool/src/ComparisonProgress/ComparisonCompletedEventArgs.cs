/*
 * Carries the outcome of a finished comparison to Completed subscribers: a success flag, the
 * result if there is one, and optionally the run scope that produced it.
 */
using System;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Ioc;

namespace Lornetec.CompareTool.ComparisonProgress
{
  public sealed class ComparisonCompletedEventArgs : EventArgs
  {
    public bool Success { get; }

    public IComparisonResult? Result { get; }

    public ComparisonRunScope? RunScope { get; }

    public ComparisonCompletedEventArgs(bool success, IComparisonResult? result, ComparisonRunScope? runScope = null)
    {
      Success = success;
      Result = result;
      RunScope = runScope;
    }
  }
}
