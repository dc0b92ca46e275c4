/*
 * Reports and cleans the w:docVar entries under w:docVars in the settings part. Scan and Clean
 * read each variable the same way, taking its value from the w:val attribute or else from the
 * element text. Both skip a variable only when its name and value are both empty, so the two
 * methods see the same set of entries. Clean asks the policy for an action per variable, applies
 * it and reports it. Finally it drops the w:docVars container once no variable is left in it.
 */
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

/// <summary>
/// Detects and cleans up document variables in a DOCX file. Document variables are a means of storing
/// arbitrary string values and are stored in the settings part, with each variable having an associated
/// name.
/// </summary>
internal sealed class DocumentVariables : IStep
{
    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        var root = doc.MainDocxPart.Settings?.XRoot;
        if (root is null) return;

        var varsElt = root.Element(XNames.W.docVars);
        var vars = varsElt?.Elements(XNames.W.docVar).ToList();

        if (vars is null or { Count: 0 }) return;

        foreach (var docVar in vars)
        {
            var name = docVar.Attribute(XNames.W.name)?.Value;

            // A missing w:val falls back to the element text, which is an empty string rather than
            // null for an element with no content.
            var value = docVar.Attribute(XNames.W.val)?.Value ?? docVar.Value;

            if (!name.IsNullOrEmpty() || !value.IsNullOrEmpty())
            {
                // A variable that has a value but no name attribute is reported under an empty
                // name.
                var docVarEntry = new MetadataEntry.DocumentVariable(name ?? string.Empty, value);
                report.Add(docVarEntry);
            }
        }
    }

    public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        var root = doc.MainDocxPart.Settings?.XRoot;
        if (root is null) return;

        var varsElt = root.Element(XNames.W.docVars);
        if (varsElt is null) return;

        var vars = varsElt.Elements(XNames.W.docVar).ToList();
        if (vars.Count == 0) return;

        foreach (var docVar in vars.ToList())
        {
            var name = docVar.Attribute(XNames.W.name)?.Value;

            var value = docVar.Attribute(XNames.W.val)?.Value ?? docVar.Value;

            if (!name.IsNullOrEmpty() || !value.IsNullOrEmpty())
            {
                var docVarEntry = new MetadataEntry.DocumentVariable(name ?? string.Empty, value);
                var action = policy.GetAction(report.Path, docVarEntry);

                switch (action)
                {
                    case CleaningAction.Preserve:
                        report.Add(docVarEntry, action);
                        break;

                    case CleaningAction.Remove:
                        docVar.Remove();
                        report.Add(docVarEntry, action);
                        break;

                    case CleaningAction.StringReplace stringReplace:
                        docVar.SetAttributeValue(XNames.W.val, stringReplace.Value);
                        report.Add(docVarEntry, action);
                        break;

                    // Any action other than preserve, remove or string replace stops the whole
                    // cleaning with an exception.
                    default:
                        throw new InvalidOperationException(
                            $"Unexpected clean action: {action.GetType().Name}"
                        );
                }
            }
        }

        if (!varsElt.Elements(XNames.W.docVar).Any()) varsElt.Remove();
    }
}
