/*
 * Password resolver that answers every resource path with null, shared through one static
 * instance.
 */
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Policies;

public class NullPasswordResolver : IPasswordResolver
{
    public static readonly NullPasswordResolver Instance = new();

    public string? GetPassword(ResourcePath path)
    {
        return null;
    }
}
