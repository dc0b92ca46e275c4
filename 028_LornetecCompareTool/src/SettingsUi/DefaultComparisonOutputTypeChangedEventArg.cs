/*
 * Event data carrying a ComparisonOutput value, fixed at construction and exposed read-only as
 * NewOutput.
 */
using System;
using Lornetec.CompareRunner;

namespace Lornetec.CompareTool.SettingsUi;

public class DefaultComparisonOutputTypeChangedEventArg : EventArgs
{
    public DefaultComparisonOutputTypeChangedEventArg(ComparisonOutput newOutput)
    {
        NewOutput = newOutput;
    }

    public ComparisonOutput NewOutput { get; }
}
