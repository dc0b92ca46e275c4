using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

/// <summary>
/// Removes references to nonexistent styles e.g. from bad docx writers.
/// </summary>
internal sealed class RemoveNonexistentStyleReferences : IProcessingStep
{
    /// <summary>
    /// The element names which all have a w:val attribute.
    /// </summary>
    static readonly HashSet<XName> elementNames =
        new[] { XNames.W.pStyle, XNames.W.rStyle, XNames.W.tblStyle }.ToHashSet();

    /// <summary>
    /// Perform pre-processing.
    /// </summary>
    public void Preprocess(DocxDocument document)
    {
        HashSet<string> styleIds = document.MainDocxPart.StyleDefinitions.Names.ToHashSet();

        // The descendants are copied to an array first because removing an element while walking
        // the live sequence would break the enumeration.
        foreach (XElement? element in document.ContentParts.SelectMany(part => part.XRoot.AssertNotNull().Descendants()).ToArray())
        {
            if (!element.Name.IsAnyOf(elementNames))
            {
                continue;
            }

            // Each of these element names carries a w:val, so a missing attribute fails here
            // instead of being skipped.
            string styleId = element.Attribute(XNames.W.val).AssertNotNull().Value;

            if (!styleIds.Contains(styleId))
            {
                // Only the reference is dropped; the paragraph, run or table keeps its content and
                // falls back to default formatting.
                element.Remove();
            }
        }
    }

    /// <summary>
    /// Perform post-processing.
    /// </summary>
    public void Postprocess(DocxDocument document)
    {
    }
}
