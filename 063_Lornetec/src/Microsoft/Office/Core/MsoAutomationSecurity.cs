using System.Runtime.InteropServices;

namespace Microsoft.Office.Core;

/// <summary>
/// Specifies the automation security mode.
/// </summary>
[TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoAutomationSecurity")]
public enum MsoAutomationSecurity
{
    /// <summary>
    /// Sets the automation security to its lowest level; enables all macros to run without warnings, without regard for which solution is calling the object model.
    /// </summary>
    msoAutomationSecurityLow = 1,
    /// <summary>
    /// Specifies the automation security is controlled by the user; the default.
    /// </summary>
    msoAutomationSecurityByUI = 2,
    /// <summary>
    /// Disables macros without notification.
    /// </summary>
    msoAutomationSecurityForceDisable = 3,
}
