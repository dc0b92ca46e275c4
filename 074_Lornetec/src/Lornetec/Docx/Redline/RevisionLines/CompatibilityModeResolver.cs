using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Xml;

namespace Lornetec.Docx.Redline.RevisionLines;

internal static class CompatibilityModeResolver
{
    /// <summary>
    /// Gets the 'latest' compatibility mode, used as the default for if the document itself doesn't specify one.
    /// </summary>
    private const int LatestCompatabilityMode = 12;

    public static int GetCompatibilityMode(FilePath filePath)
    {
        DocxDocument doc = DocxDocument.Open(filePath, false);

        // When several compatibilityMode settings are present, the last one wins; a missing
        // settings part, compat element or entry leaves the value null.
        string? compatibilityMode = doc
            .MainDocxPart.Settings?.XRoot?.Element(XNames.W.compat)?.Elements(XNames.W.compatSetting)
            .LastOrDefault(c => c.AttributeValue(XNames.W.name) == "compatibilityMode")
            ?.AttributeValue(XNames.W.val);

        // A missing or non-numeric value falls back to the latest mode, 12, so a document without
        // the setting is treated as current.
        return int.TryParse(compatibilityMode, out int value)
            ? value
            : LatestCompatabilityMode;
    }
}
