namespace Lornetec.Sweeper.Engine.Policies;

using System;

/// <summary>
/// Extensions methods for <see cref="CleaningAction"/>.
/// </summary>
public static class CleaningActionExtensions
{
    /// <summary>
    /// Converts a <see cref="CleaningAction"/> to its <see cref="CleaningActionKind"/> enum equivalent.
    /// </summary>
    public static CleaningActionKind ToKind(this CleaningAction action)
    {
        // The kind does not carry the StringReplace replacement value. An unrecognised variant
        // throws here, unlike DefaultActionForKind, which falls back to Remove.
        return action switch
        {
            CleaningAction.Preserve => CleaningActionKind.Preserve,
            CleaningAction.Remove => CleaningActionKind.Remove,
            CleaningAction.StringReplace => CleaningActionKind.StringReplace,
            CleaningAction.ImageReplace => CleaningActionKind.ImageReplace,
            CleaningAction.Flatten => CleaningActionKind.Flatten,
            _ => throw new ArgumentOutOfRangeException(nameof(action), action.GetType().Name, "Unknown CleaningAction variant"),
        };
    }
}
