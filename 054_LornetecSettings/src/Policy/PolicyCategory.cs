/*
 * Holds a policy category's name and display-name key, plus an optional parent category reference.
 */
namespace Lornetec.Settings.Policy;

public sealed class PolicyCategory(string name, string displayNameKey)
{
    public string Name { get; } = name;

    public string DisplayNameKey { get; } = displayNameKey;

    public string? ParentCategoryRef { get; init; }
}
