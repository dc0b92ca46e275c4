/*
 * Bundles a side, a text string and a text-mode flag, each required and settable only during
 * initialization.
 */
using Lornetec.Utilities.NetStandard;

namespace Lornetec.CompareTool.CompareSelector.Messages;

public sealed class TextInputUpdatedMessage
{
    public required Side Side { get; init; }
    public required string Text { get; init; }
    public required bool IsInTextMode { get; init; }
}
