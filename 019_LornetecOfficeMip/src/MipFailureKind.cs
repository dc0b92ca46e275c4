namespace Lornetec.Office.Mip;

/// <summary>
/// The subtype a caller keys its UX on.
/// </summary>
public enum MipFailureKind
{
    /// <summary>
    /// Callers key their UX on these names, so renaming or removing a member affects them.
    /// </summary>
    SignInRequired,
    ConsentRequired,

    WrongTenant, AccessDenied, Transient, Unsupported, Staging, Unclassified,
}
