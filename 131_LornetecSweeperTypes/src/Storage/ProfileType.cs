namespace Lornetec.Sweeper.Types.Storage;

/// <summary>
/// Identifies the origin of a profile in the layered store.
/// </summary>
public enum ProfileType
{
    /// <summary>
    /// Hardcoded in the application; always available.
    /// </summary>
    BuiltIn,

    /// <summary>
    /// Sourced from the managed (admin-controlled) directory.
    /// </summary>
    Admin,

    /// <summary>
    /// Created or customized in the user-local store.
    /// </summary>
    User
}
