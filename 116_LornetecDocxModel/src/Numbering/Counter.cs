namespace Lornetec.Docx.Model.Numbering;

/// <summary>
/// Counts one list level; after a Reset the next MoveNext restarts from the override, or from its
/// own start when none was given.
/// </summary>
public sealed class Counter
{
    private int? resetTo;
    private int? position;
    private int? current;

    /// <summary>
    /// Move to the next count, using the starting value provided the first time this runs.
    /// </summary>
    /// <param name="start">start value from which to start counting. this value only applies the first time this is run, and can be overwritten by <see cref="Reset"/>.</param>
    public bool MoveNext(int start)
    {
        // 1 and 2. Remember position
        position = position is { } p ? p + 1 : resetTo ?? start;

        // 3. Set current = position
        current = position;

        return true;
    }

    public void Reset(int? startValueOverride = null)
    {
        resetTo = startValueOverride;
        position = null;
    }

    /// <summary>
    /// Before any MoveNext this is 1; after a Reset it shows the last count until the next
    /// MoveNext, which then restarts.
    /// </summary>
    public int Current => current ?? 1;
}
