/*
 * Turns a protection preparation error into the string "ERR:" followed by a JSON envelope. The
 * envelope holds a mapped error code, the error message and details naming the older and newer
 * files and which of them failed.
 */
using Lornetec.CompareTool.DocumentPreparation;
using Newtonsoft.Json;


namespace Lornetec.CompareTool.ComparisonProgress;

internal static class MipStructuredError
{
  public static string Build(MipPreparationError error, bool isOlderFile,
    string? olderFileName, string? newerFileName)
  {
    // owner and canView stay null, and are written as JSON nulls, unless the error is an
    // access-denied one.
    var access = error as MipAccessDeniedError;
    var envelope = new
    {
      error = true,
      code = MapCode(error),
      message = error.Message,
      details = new
      {
        isOlderFile,
        isNewerFile = !isOlderFile,
        olderFileName,
        newerFileName,
        owner = access?.Owner,
        canView = access?.CanView
      }
    };
    return "ERR:" + JsonConvert.SerializeObject(envelope);
  }

  /// <summary>
  /// Wrong-tenant shares the sign-in code with auth-required; any error type not listed falls back
  /// to MIP_TRANSIENT.
  /// </summary>
  private static string MapCode(MipPreparationError error) =>
    error switch
    {
      MipAuthRequiredError => "MIP_SIGN_IN_REQUIRED",
      MipWrongTenantError => "MIP_SIGN_IN_REQUIRED", // same sign-in UX
      MipConsentRequiredError => "MIP_CONSENT_REQUIRED",
      MipAccessDeniedError => "MIP_ACCESS_DENIED",
      MipUnsupportedError => "MIP_UNSUPPORTED",
      _ => "MIP_TRANSIENT"
    };
}
