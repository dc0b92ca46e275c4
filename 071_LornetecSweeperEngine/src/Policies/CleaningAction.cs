/*
 * Cleaning actions as nested sealed records of one abstract record; only StringReplace carries
 * data, its replacement Value.
 */
namespace Lornetec.Sweeper.Engine.Policies;

public abstract record CleaningAction
{
    public sealed record Preserve : CleaningAction;
    public sealed record Remove : CleaningAction;
    public sealed record StringReplace(string Value) : CleaningAction;
    public sealed record ImageReplace : CleaningAction;
    public sealed record Flatten : CleaningAction;
}
