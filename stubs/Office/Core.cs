// Stand-in for the Office primary interop assembly (Microsoft.Office.Core, not served): the shared
// Office enums the callers and the Word/PowerPoint stand-ins use, with the type library's values.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1,
        msoTriStateToggle = -3,
        msoTriStateMixed = -2,
    }

    public enum MsoAutomationSecurity
    {
        msoAutomationSecurityLow = 1,
        msoAutomationSecurityByUI = 2,
        msoAutomationSecurityForceDisable = 3,
    }

    public enum MsoEncoding
    {
        msoEncodingUTF8 = 65001,
    }
}
