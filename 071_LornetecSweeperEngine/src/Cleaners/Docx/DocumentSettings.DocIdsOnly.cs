/*
 * Finds the w14:docId and w15:docId elements among the direct children of the settings root and
 * turns each non-empty w:val into an Identifier entry. Scan and Clean share ProcessSettings, which
 * matches the elements and hands each one with its entry to a callback. Scan only reports; Clean
 * asks the policy for an action, applies it to the element and then reports the entry with that
 * action. Documents without a settings part are left alone.
 */
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

/// <summary>
/// Detects and cleans up document identifier elements (w14:docId and w15:docId) in the
/// settings part of a DOCX file.
/// </summary>
internal class DocumentSettings : IStep
{
    private static readonly Dictionary<XName, Func<string, MetadataEntry>> _documentIds = new()
    {
        { XNames.W14.docId, s => new MetadataEntry.Identifier(s) },
        { XNames.W15.docId, s => new MetadataEntry.Identifier(s) },
    };

    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        var root = doc.MainDocxPart.Settings?.XRoot;
        if (root is null) return;

        ProcessSettings(root, (_, entry) => report.Add(entry));
    }

    public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        var root = doc.MainDocxPart.Settings?.XRoot;
        if (root is null) return;

        ProcessSettings(
            root,
            (item, entry) =>
            {
                CleaningAction action = policy.GetAction(report.Path, entry);
                switch (action)
                {
                    case CleaningAction.Preserve: break;
                    case CleaningAction.Remove: item.Remove(); break;
                    case CleaningAction.StringReplace sr:
                        item.SetAttributeValue(XNames.W.val, sr.Value);
                        break;
                }
                // Every matched element is reported, including preserved ones. An action other
                // than the three handled leaves the element unchanged but is still reported.
                report.Add(entry, action);
            }
        );
    }

    private static void ProcessSettings(
        XElement root,
        Action<XElement, MetadataEntry> action
    )
    {
        var elts = new List<XElement>(root.Elements());
        // The elements are copied first, so removing the current element does not end the
        // walk early.
        foreach (var item in elts)
        {
            if (!_documentIds.TryGetValue(item.Name, out var entryFn)) continue;

            var s = item.Attribute(XNames.W.val)?.Value;
            if (s.IsNullOrEmpty()) continue;

            action(item, entryFn(s.AssertNotNull()));
        }
    }
}
