using System.Globalization;
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Xml;


namespace CompatibilityModeReading;

/// <summary>
/// Utility for looking up document's compatibility version value.
/// </summary>
internal static class CompatibilityModeReader
{
    /// <summary>
    /// Obtain the "compatibility version" value, or a safe default, e.g. 12 for Word 2007.
    /// </summary>
    public static int ReadCompatibilityMode(FilePath fileName)
    {
        var document = DocxDocument.Open(fileName);
        var settings = document.MainDocxPart.Settings;

        // The last compatibilityMode setting wins when several are present; any missing settings
        // part, compat element or val attribute falls through to the default.
        var modeStr = settings?.XRoot
            ?.Element(XNames.W.compat)
            ?.Elements(XNames.W.compatSetting)
            .LastOrDefault(x => x.AttributeValue(XNames.W.name) == "compatibilityMode")
            ?.AttributeValue(XNames.W.val);

        // This is the appropriate fall-back value as per ECMA-376 Part 1 section 17.19.1
        const int defaultValue = 12;
        // Non-numeric values also fall back to 12; invariant culture keeps the parse independent
        // of the machine's locale.
        return (modeStr != null && int.TryParse(modeStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out var mode))
            ? mode
            : defaultValue;
    }
}
