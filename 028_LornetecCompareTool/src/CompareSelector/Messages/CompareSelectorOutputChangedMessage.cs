/*
 * Holds one required ComparisonOutput, which can be set only during object initialization.
 */
using Lornetec.CompareRunner;

namespace Lornetec.CompareTool.CompareSelector.Messages;

public class CompareSelectorOutputChangedMessage
{
    public required ComparisonOutput NewOutput { get; init; }
}
