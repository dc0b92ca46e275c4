using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Policies;

/// <summary>
/// Supplies the user's password for each resource path.
/// </summary>
/// <returns><c>null</c>/<c>""</c> if no password is required for this file<br />
/// otherwise the user's password for this file. ie "*" if the password hasn't been entered for that file.
/// Use this in applications that needs to interactively pickup
/// the password from the user.
/// </returns>
public interface IPasswordResolver
{
    /// <summary>
    /// Return null or an empty string when no password is needed. Return "*" when the user has not
    /// entered one yet.
    /// </summary>
    string GetPassword(ResourcePath path);
}
