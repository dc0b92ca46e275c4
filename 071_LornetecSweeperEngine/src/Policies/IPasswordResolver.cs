/*
 * Supplies the password to use for a given resource path.
 */
namespace Lornetec.Sweeper.Engine.Policies;

using Lornetec.Sweeper.Engine.Reports;

public interface IPasswordResolver
{
    string GetPassword(ResourcePath path);
}
