/*
 * Holds the outcome of one read: the own collection's state, problem and content, plus managed
 * items and items keyed by list name, set-aside items and admin problems. The internal constructor
 * stores the given dictionaries and lists by reference without copying, so the caller's later
 * changes to them show through.
 */
namespace Lornetec.Settings.Collections;

public sealed class CollectionSnapshot
{
    private readonly Dictionary<string, List<CollectionItem>> managed;
    private readonly Dictionary<string, List<CollectionItem>> items;
    private readonly IReadOnlyList<SetAsideItem> setAside;
    private readonly IReadOnlyList<AdminProblem> adminProblems;

    internal CollectionSnapshot(
        CollectionReadResult own,
        Dictionary<string, List<CollectionItem>> managed,
        Dictionary<string, List<CollectionItem>> items,
        List<SetAsideItem> setAside,
        List<AdminProblem> adminProblems)
    {
        this.OwnState = own.State;
        this.OwnProblem = own.Problem;
        this.Own = own.Collection;

        this.managed = managed;
        this.items = items;
        this.setAside = setAside;
        this.adminProblems = adminProblems;
    }

    public CollectionState OwnState { get; }

    public string? OwnProblem { get; }

    /// <summary>
    /// Editing is allowed only when the own collection read as Readable.
    /// </summary>
    public bool IsEditable => this.OwnState == CollectionState.Readable;

    public CollectionContent? Own { get; }

    /// <summary>
    /// Looks up the list name directly in the dictionary, so an unknown name throws
    /// KeyNotFoundException instead of returning an empty list.
    /// </summary>
    public IReadOnlyList<CollectionItem> Managed(string list)
        => this.managed[list];

    public IReadOnlyList<CollectionItem> Items(string list)
        => this.items[list];

    public IReadOnlyList<SetAsideItem> SetAside => this.setAside;

    public IReadOnlyList<AdminProblem> AdminProblems => this.adminProblems;
}
