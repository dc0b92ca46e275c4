/*
 * Finds three kinds of metadata in the main part's settings: document ID elements (w14/w15 docId),
 * an attached template that is an external relationship, and mail-merge data connections. Scan
 * reports each kind it finds. Clean asks the policy for an action on each one and reports the
 * entry with that action. Both paths share ProcessSettings, AttachedTemplate and
 * DataConnectionsReferences for detection. ProcessSettings receives a callback, so Scan only
 * records entries while Clean can also edit or remove the elements.
 */
using System.Collections.Frozen;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Opc;
using Lornetec.Sweeper.Engine.Policies;
using static Lornetec.Sweeper.Engine.Policies.CleaningAction;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

/// <summary>
/// A cleaner for document settings.
/// These are found in the DocumentSettings part, and are frequently interesting from
/// an attribution standpoint to developers trying to reverse-engineer a file.
/// </summary>
internal class DocumentSettings : IStep
{
    /// <summary>
    /// Maps a settings element name to a function that builds the report entry from that element's
    /// w:val; only the two docId names are recognised.
    /// </summary>
    private static readonly FrozenDictionary<XName, Func<string, MetadataEntry>> IdMetadataTransformations =
        new Dictionary<XName, Func<string, MetadataEntry>>
        {
            { XNames.W14.docId, s => new MetadataEntry.Identifier(s) },
            { XNames.W15.docId, s => new MetadataEntry.Identifier(s) },
        }.ToFrozenDictionary();

    /// <summary>
    /// Mail-merge child elements whose non-empty w:val counts as an external data reference.
    /// </summary>
    private static readonly XName[] PathNames = [XNames.W.query, XNames.W.connectString, XNames.W.udl];

    /// <summary>
    /// If there is no settings part or it has no XML root, nothing is reported.
    /// </summary>
    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        var settings = doc.MainDocxPart.Settings;
        if (settings?.XRoot is not { } root)
        {
            return;
        }

        ProcessSettings(root, (_, entry) => report.Add(entry));

        var template = AttachedTemplate(doc, settings);
        if (template is not null)
        {
            report.Add(ToEntry(template));
        }

        var datasource = DataConnectionsReferences(root);
        if (datasource is not null)
        {
            report.Add(new MetadataEntry.DataConnections());
        }
    }

    /// <summary>
    /// Template and data-connection entries support only keep-or-remove here, while ID entries can
    /// also take a replacement value.
    /// </summary>
    public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        var settings = doc.MainDocxPart.Settings;
        if (settings?.XRoot is not { } root)
        {
            return;
        }

        // Applies the policy's action to one docId element: keep it, remove it, or overwrite its
        // w:val, the attribute ProcessSettings read the ID from. The entry is then reported with
        // the action.
        void Process(XElement item, MetadataEntry entry)
        {
            var action = policy.GetAction(report.Path, entry);
            switch (action)
            {
                case Preserve:
                    break;
                case Remove:
                    item.Remove();
                    break;
                case StringReplace replace:
                    item.SetAttributeValue(XNames.W.val, replace.Value);
                    break;
            }

            report.Add(entry, action);
        }

        ProcessSettings(root, Process);

        var template = AttachedTemplate(doc, settings);
        if (template is not null)
        {
            var entry = ToEntry(template);
            var action = policy.GetAction(report.Path, entry);
            // Any action other than Preserve, StringReplace included, removes the template
            // reference rather than rewriting it.
            if (action is not Preserve)
            {
                doc.RemoveTemplate();
            }

            report.Add(entry, action);
        }

        if (DataConnectionsReferences(root) is { } datasource)
        {
            var entry = new MetadataEntry.DataConnections();
            var action = policy.GetAction(report.Path, entry);
            // As with the template, any non-Preserve action removes the whole mail-merge block
            // together with the parts it references.
            if (action is not Preserve)
            {
                RemoveConnections(settings, datasource);
            }

            report.Add(entry, action);
        }
    }

    /// <summary>
    /// Returns the w:mailMerge element only if some descendant carries an r:id, or is a query,
    /// connectString or udl element with a non-empty w:val. A mailMerge block without any of these
    /// counts as having no connections and yields null.
    /// </summary>
    private static XElement? DataConnectionsReferences(XElement root)
    {
        var datasource = root.Element(XNames.W.mailMerge);
        if (datasource is null || !datasource.Descendants().Any(e =>
        {
            if (e.Attribute(XNames.R.id) != null)
            {
                return true;
            }

            return PathNames.Contains(e.Name) && !string.IsNullOrEmpty(e.Attribute(XNames.W.val)?.Value);
        }))
        {
            return null;
        }

        return datasource;
    }

    /// <summary>
    /// Relationship IDs are collected from the block before it is detached, so they can be released
    /// afterwards.
    /// </summary>
    private static void RemoveConnections(DocxPart part, XElement datasource)
    {
        var ids = datasource.Descendants()
            .Attributes(XNames.R.id)
            .Select(a => a.Value)
            .ToList();

        datasource.Remove();

        // At this point, all references to the relationship are gone from the settings file,
        // so we'll let truly orphaned relationships go.
        foreach (var id in ids)
        {
            // First tries to delete the part the ID points to. If DeletePart returns false, it
            // deletes only the relationship entry, which covers external targets that have no
            // part.
            if (!part.DeletePart(id))
            {
                part.DeleteRelationship(id);
            }
        }
    }

    /// <summary>
    /// Reports only recognised ID elements that have a non-empty w:val. A docId with an empty or
    /// missing w:val is skipped.
    /// </summary>
    private static void ProcessSettings(XElement root, Action<XElement, MetadataEntry> action)
    {
        // The children are copied into a list because the callback may remove the current element
        // during the loop.
        foreach (var element in root.Elements().ToList())
        {
            if (IdMetadataTransformations.TryGetValue(element.Name, out var f))
            {
                var s = element.Attribute(XNames.W.val)?.Value;
                if (!s.IsNullOrEmpty())
                {
                    action(element, f(s.AssertNotNull()));
                }
            }
        }
    }

    /// <summary>
    /// Returns null when the document has no attached-template ID, the settings part has no
    /// relationship with that ID, or the relationship is internal.
    /// </summary>
    private static OpcRelationship? AttachedTemplate(DocxDocument doc, DocxPart settings)
    {
        // verify the template is an external relationship - internal ones are commonly
        // produced from Office's handling of the same format in another type of file
        if (doc.AttachedTemplateId is not { } id ||
            !settings.TryGetReferenceRelationship(id, out var template) ||
            template is not { TargetMode: OpcTargetMode.External })
        {
            return null;
        }

        return template;
    }

    private static MetadataEntry ToEntry(OpcRelationship template) =>
        new MetadataEntry.ExtendedProperty("AttachedTemplate", template.TargetText);
}
