/*
 * Keeps passwords per resource path in one dictionary; the indexer and the explicit GetPassword
 * read it through the same lookup.
 */
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Sweeper.Engine.Policies;

public class PasswordResolver : IPasswordResolver
{
    private readonly Dictionary<ResourcePath, string> _passwords = new();

    public string? this[ResourcePath path]
    {
        get => _passwords.ValueOrDefault(path);
        // Assigning to a path already present replaces its stored password.
        set => _passwords[path] = value;
    }

    string? IPasswordResolver.GetPassword(ResourcePath path)
    {
        return _passwords.ValueOrDefault(path);
    }
}
