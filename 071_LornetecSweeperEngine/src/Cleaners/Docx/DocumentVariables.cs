/*
 * Reports and cleans the w:docVar entries under w:docVars in the main part's settings. For each
 * entry the value comes from the w:val attribute, falling back to the element's text. An entry is
 * skipped only when both name and value are empty. Otherwise, a missing name or value becomes an
 * empty string, so a variable named "x" with no value is reported as ("x", ""). Clean asks the
 * policy for an action per entry and removes the container once it holds no docVar elements.
 */
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Sweeper.Engine.Policies;
using static Lornetec.Sweeper.Engine.Policies.CleaningAction;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

/// <summary>
/// Cleaner for document variables stored in settings.xml.
/// Document variables are name-value pairs that can be referenced in headers, footers,
/// or other document parts via Word fields.
/// </summary>
internal sealed class DocumentVariables : IStep
{
    /// <summary>
    /// Returns without reporting anything when there is no settings root, no docVars container, or
    /// no docVar children.
    /// </summary>
    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        var settingsPart = doc.MainDocxPart.Settings;
        var root = settingsPart?.XRoot;
        if (root is null)
        {
            return;
        }

        var docVarsElement = root.Element(XNames.W.docVars);
        var docVars = docVarsElement?.Elements(XNames.W.docVar).ToList();
        if (docVars is null || docVars.Count == 0)
        {
            return;
        }

        foreach (var docVarElement in docVars)
        {
            var name = docVarElement.Attribute(XNames.W.name)?.Value;
            // The attribute wins when present, even if empty. Element text is used only when w:val
            // is absent.
            var value = docVarElement.Attribute(XNames.W.val)?.Value ?? docVarElement.Value;

            // Skip empty/invalid entries
            if (name.IsNullOrEmpty() && value.IsNullOrEmpty())
            {
                // Skipped entries are neither reported nor cleaned, and they stay in the document.
                continue;
            }

            var entry = new MetadataEntry.DocumentVariable(name ?? string.Empty, value ?? string.Empty);
            report.Add(entry);
        }
    }

    /// <summary>
    /// Applies the same extraction rules as Scan, so the entries sent to the policy match those
    /// Scan reports.
    /// </summary>
    public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        var settingsPart = doc.MainDocxPart.Settings;
        var root = settingsPart?.XRoot;
        if (root is null)
        {
            return;
        }

        var docVarsElement = root.Element(XNames.W.docVars);
        if (docVarsElement is null)
        {
            return;
        }

        // The docVar children are copied into a list because entries are removed from the
        // container during the loop.
        var docVars = docVarsElement.Elements(XNames.W.docVar).ToList();
        if (docVars.Count == 0)
        {
            return;
        }

        // Process each document variable individually (like custom properties)
        foreach (var docVarElement in docVars.ToList())
        {
            var name = docVarElement.Attribute(XNames.W.name)?.Value;
            var value = docVarElement.Attribute(XNames.W.val)?.Value ?? docVarElement.Value;

            // Skip empty/invalid entries
            if (name.IsNullOrEmpty() && value.IsNullOrEmpty())
            {
                continue;
            }

            var entry = new MetadataEntry.DocumentVariable(name ?? string.Empty, value ?? string.Empty);
            // Each entry gets its own policy decision, so one variable can be kept while another
            // is removed.
            var action = policy.GetAction(report.Path, entry);

            switch (action)
            {
                case Preserve:
                    report.Add(entry, action);
                    break;
                case Remove:
                    // Remove the docVar element entirely
                    docVarElement.Remove();
                    report.Add(entry, action);
                    break;
                // The replacement is written to w:val. Any inner text is left alone, but later
                // reads still see the replacement because w:val takes precedence.
                case StringReplace stringReplace:
                    // Replace the value
                    docVarElement.SetAttributeValue(XNames.W.val, stringReplace.Value);
                    report.Add(entry, action);
                    break;
                default:
                    // Only Preserve, Remove and StringReplace are handled; any other action type
                    // stops cleaning with an exception.
                    throw new InvalidOperationException($"Unexpected clean action: {action.GetType().Name}");
            }
        }

        // Remove the container once no docVar elements remain
        if (!docVarsElement.Elements(XNames.W.docVar).Any())
        {
            // Reached only when every docVar was removed. A skipped empty entry or a kept one
            // leaves the container in place.
            docVarsElement.Remove();
        }
    }
}
