using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Schema.XNames;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Model.Runners;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

/// <summary>
/// Is called in preprocessing and postprocessing.
/// If the settings don't enable "w:evenAndOddHeaders", header and footer references
/// with "w:type='even'" are hidden, so they and the parts they point to are removed
/// while preprocessing.
/// While postprocessing, "w:evenAndOddHeaders" is turned on if the main document
/// still declares even headers or footers.
/// </summary>
internal class ProcessEvenRunners : IProcessingStep
{
    public void Preprocess(DocxDocument document)
    {
        RemoveHiddenEvenRunners(document);
    }

    public void Postprocess(DocxDocument document)
    {
        DisableEvenAndOddHeaders(document);
    }

    /// <summary>
    /// Removes the header and footer references with the "w:type='even'" attribute
    /// from the main document and deletes the parts they point to.
    /// </summary>
    private static void RemoveHiddenEvenRunners(DocxDocument document)
    {
        // When even and odd headers are enabled the even references are visible and must be kept.
        if (IsEvenAndOddHeaderEnabled(document))
        {
            // Even headers and footers are shown, nothing to remove.
            return;
        }

        // Only the main document part is searched; references to even headers or footers elsewhere
        // stay.
        var headerFootersToRemove = document
            .MainDocxPart.XRoot.Descendants(W.headerReference)
            .Concat(document.MainDocxPart.XRoot.Descendants(W.footerReference))
            .Where(r =>
                object.Equals(r.Attribute(W.type)?.Value, (string)RunnerType.Even)
            )
            .ToList();

        // Several references can point to the same part, so relationship ids are deduplicated
        // before deleting.
        var partNames = headerFootersToRemove
            .Select(r => r.Attribute(R.id).AssertNotNull().Value)
            .Distinct();
        foreach(string partName in partNames)
        {
            document.MainDocxPart.DeletePart(partName);
        }

        // The references are removed after their parts are deleted, since their relationship ids
        // are read from them first.
        headerFootersToRemove.Remove();
    }

    private static bool IsEvenAndOddHeaderEnabled(IReadOnlyDocxDocument document)
    {
        var expectedDifferentEvenAndOddSetting = document
            .MainDocxPart.Settings?.XRoot?.Element(W.evenAndOddHeaders);
        // A missing settings part or element counts as not enabled.
        return Conversions.CtOnOffToBool(expectedDifferentEvenAndOddSetting);
    }

    /// <summary>
    /// wml404 part 1 13.6.4 <para />
    /// If the main document declares header or footer references with
    /// w:type='even', w:evenAndOddHeaders is created in the settings if missing
    /// and turned on by removing its w:val attribute.
    /// </summary>
    private static void DisableEvenAndOddHeaders(DocxDocument document)
    {
        var existsHeaderFooterDeclaration = document
            .MainDocxPart.XRoot.Descendants(W.headerReference)
            .Concat(document.MainDocxPart.XRoot.Descendants(W.footerReference))
            .Any(r => object.Equals(r.AttributeValue(W.type), (string)RunnerType.Even));
        if (!existsHeaderFooterDeclaration)
        {
            return;
        }

        // Runs only when an even reference remains; the element is placed in schema order within
        // the settings.
        var evenAndOddHeaders = document
            .MainDocxPart.Settings?.XRoot?
            .GetOrCreateElementInWmlOrder(W.evenAndOddHeaders, W.Namespace + "CT_Settings");
        // Removing w:val leaves the on-off element turned on, whatever value it had before.
        evenAndOddHeaders?.Attribute(W.val)?.Remove();
    }
}
