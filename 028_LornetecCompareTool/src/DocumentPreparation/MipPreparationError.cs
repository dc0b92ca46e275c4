namespace Lornetec.CompareTool.DocumentPreparation;

/// <summary>
/// IRM-, auth- and capacity-driven outcomes of a Purview/MIP preparation step.
/// These are NOT document-decode failures.
/// </summary>
public abstract record MipPreparationError(string Message, Exception? Cause)
    : PreparationError(Message, Cause);

/// <summary>Microsoft sign-in is required to open the protected file.</summary>
public record MipAuthRequiredError(Exception? Cause = null)
    : MipPreparationError("Microsoft sign-in is required to open this protected file.", Cause);

/// <summary>The organisation that protected the file has not approved the Lornetec client app.</summary>
public record MipConsentRequiredError(Exception? Cause = null)
    : MipPreparationError("The organisation that protected this file has not approved Lornetec for protected files.", Cause);

/// <summary>
/// The file is protected by another organisation; carries the tenant id and the signed-in identity.
/// </summary>
public record MipWrongTenantError(string TenantId, string SignedInAs, Exception? Cause = null)
    : MipPreparationError("This file is protected by another organisation.", Cause);

/// <summary>Insufficient rights to extract content; carries the owner and whether viewing is allowed.</summary>
public record MipAccessDeniedError(string Owner, bool CanView, Exception? Cause = null)
    : MipPreparationError("Insufficient rights to extract content from this protected file.", Cause);

/// <summary>The protection service could not be reached.</summary>
public record MipTransientError(Exception? Cause = null)
    : MipPreparationError("The Microsoft protection service could not be reached.", Cause);

/// <summary>The Purview SDK cannot open this protected file.</summary>
public record MipUnsupportedError(Exception? Cause = null)
    : MipPreparationError("The Purview SDK cannot open this protected file.", Cause);
