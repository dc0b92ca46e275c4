using System.Text.RegularExpressions;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

/// <summary>
/// Replace the not-reserved XML whitespace characters (CR, LF, TAB)
/// in text elements by simple spaces.
/// </summary>
internal class ReplaceReservedWhitespaceCharacters : IProcessingStep
{
    /// <summary>
    /// "\r\n" is matched as one unit, so a CRLF pair becomes a single space, not two; a lone CR, LF
    /// or TAB also becomes one space.
    /// </summary>
    static readonly Regex reservedWhitespaceChars = new(@"(\r?\n)|\r|\t");

    /// <summary>
    /// Perform pre-processing.
    /// </summary>
    public void Preprocess(DocxDocument document)
    {
        // Parts that are not XML have no text elements to rewrite.
        foreach (DocxPart part in document.ContentParts.Where(part => part.IsXml))
        {
            XElement? root = part.XRoot;

            if (root is null)
            {
                continue;
            }

            // Only w:t content is changed, so real w:tab and w:br elements stay as they are.
            root.Descendants(XNames.W.t)
                .ForEach(text => text.Value = ReplaceNonreservedWhitespaceChars(text.Value));
        }
    }

    /// <summary>
    /// Perform post-processing.
    /// </summary>
    public void Postprocess(DocxDocument document)
    {
    }

    static string ReplaceNonreservedWhitespaceChars(string value) => reservedWhitespaceChars.Replace(value, " ");
}
