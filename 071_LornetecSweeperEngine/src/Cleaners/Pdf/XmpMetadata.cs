/*
 * Reads the XMP packet in a PDF's /Metadata stream, turns its RDF attributes and property elements
 * into metadata entries, and either reports them (Scan) or applies the configured policy to each
 * one and writes the packet back (Clean). Both paths parse the stream with repair and skip an
 * empty stream. A parse failure becomes a single corrupted-metadata entry, and Clean may then
 * remove the /Metadata key. AttributeValues reads attributes of rdf:Description elements,
 * ElementValues reads property elements and unwraps rdf:Alt/Seq/Bag lists, and ToEntry maps each
 * name to an entry kind. Clean decides every action first, then edits the tree, then reports, then
 * serializes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Lornetec.PDF.Qpdf;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Schema.Xmp;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf
{
  // Inside the namespace block so it wins over the Lornetec.PDF namespace.
  using PDF = Lornetec.Sweeper.Engine.Schema.Xmp.PDF;

  internal class XmpMetadata : IStep
  {
    /// <summary>
    /// Shared entry used both as the scan report item and as the policy lookup key in
    /// HandleUnreadableMetadata.
    /// </summary>
    static readonly MetadataEntry CorruptedMetadata = new MetadataEntry.Unclassified("XMP", "Corrupted/unreadable XMP metadata");

    /// <summary>
    /// RDF/XMP structural element names; FindInterestingElements excludes these from its results,
    /// so only property elements become entries.
    /// </summary>
    static readonly HashSet<XName> FrameworkNames = new HashSet<XName>
    {
      X.xmpmeta,
      RDF.RDF_,
      RDF.Description,
    };

    /// <summary>
    /// Both the prefixed and unprefixed rdf:about are skipped because they name the described
    /// resource rather than a property.
    /// </summary>
    static readonly HashSet<XName> RdfAboutNames = new HashSet<XName>
    {
      RDF.about,
      RDFUnprefixed.about,
    };

    /// <summary>
    /// Several schemas map to the same entry kind, so one document can report Title from dc:title,
    /// pdf:Title and xmp:Title separately. Names absent here fall through to ToEntry's
    /// custom-property branch.
    /// </summary>
    static readonly Dictionary<XName, Func<string, MetadataEntry>> String2EntryConverters = new Dictionary<XName, Func<string, MetadataEntry>>
    {
      { DC.creator, v => new MetadataEntry.Creator(v) },
      { DC.title, v => new MetadataEntry.Title(v) },
      { DC.description, v => new MetadataEntry.Description(v) },
      { DC.subject, v => new MetadataEntry.Subject(v) },
      { DC.identifier, v => new MetadataEntry.Identifier(v) },
      { DC.language, v => new MetadataEntry.Language(v) },
      { DC.date, v => new MetadataEntry.CreatedDate(v) },

      { PDF.Title, v => new MetadataEntry.Title(v) },
      { PDF.Author, v => new MetadataEntry.Author(v) },
      { PDF.Producer, v => new MetadataEntry.Producer(v) },
      { PDF.Keywords, v => new MetadataEntry.Keywords(v) },
      { PDF.Subject, v => new MetadataEntry.Subject(v) },
      { PDF.Creator, v => new MetadataEntry.Creator(v) },
      { PDF.CreationDate, v => new MetadataEntry.CreatedDate(v) },
      { PDF.Trapped, v => new MetadataEntry.CustomProperty("pdf:Trapped", v) },

      { XMP.CreateDate, v => new MetadataEntry.CreatedDate(v) },
      { XMP.ModifyDate, v => new MetadataEntry.ModifiedDate(v) },
      { XMP.CreatorTool, v => new MetadataEntry.Producer(v) },
      { XMP.MetadataDate, v => new MetadataEntry.ModifiedDate(v) },
      { XMP.Title, v => new MetadataEntry.Title(v) },
      { XMP.Author, v => new MetadataEntry.Author(v) },
      { XMP.Description, v => new MetadataEntry.Description(v) },

      { XmpMM.DocumentID, v => new MetadataEntry.Identifier(v) },
      { XmpMM.InstanceID, v => new MetadataEntry.Identifier(v) },
      { XmpMM.OriginalDocumentID, v => new MetadataEntry.Identifier(v) },
      { XmpMM.Manager, v => new MetadataEntry.Manager(v) },
      { XmpMM.VersionID, v => new MetadataEntry.DocumentVersion(v) },
      { XmpMM.Versions, v => new MetadataEntry.DocumentVersion(v) },
      { XmpMM.History, v => new MetadataEntry.DocumentVersion(v) },
    };

    /// <summary>
    /// ToEntry returns null for these names, so they are neither reported nor cleaned.
    /// </summary>
    static readonly HashSet<XName> RemovableProperties = new HashSet<XName>
    {
      PDF.PDFVersion,
    };

    public void Scan(IDispatchingCleaner cleaner, Config config, QPdfDoc doc, FileScanBuilder report)
    {
      if (!doc.Root.TryGetValue("/Metadata", out var metadata))
      {
        return;
      }

      // A /Metadata value that is not a stream is thrown as an error rather than reported as
      // corrupted metadata.
      if (!(metadata is QPdfStream stream))
      {
        throw new InvalidOperationException("Unexpected type for metadata dictionary, found " + metadata.GetType().Name);
      }

      XDocument xmlDoc;
      try
      {
        var data = stream.GetData();
        if (data.Length == 0)
          return; // stream does not contain any metadata

        // Only XmlException and InvalidOperationException from reading or parsing are turned into
        // the corrupted entry; any other exception propagates.
        xmlDoc = XmpSerializer.ParseWithRepair(data);
      }
      catch (Exception e) when (e is XmlException || e is InvalidOperationException)
      {
        report.Add(CorruptedMetadata);
        return;
      }

      foreach (var (_, entry) in AttributeValues(xmlDoc))
      {
        report.Add(entry);
      }

      // A list property contributes one report entry per rdf:li item.
      foreach (var (_, items) in ElementValues(xmlDoc))
      {
        foreach (var entry in items)
        {
          report.Add(entry);
        }
      }
    }

    public void Clean(IDispatchingCleaner cleaner, Config config, QPdfDoc doc, FileCleaningBuilder report)
    {
      if (!doc.Root.TryGetValue("/Metadata", out var metadata))
      {
        return;
      }

      if (!(metadata is QPdfStream stream))
      {
        throw new InvalidOperationException("Unexpected type for metadata dictionary, found " + metadata.GetType().Name);
      }

      XDocument xmlDoc;
      (XAttribute attribute, MetadataEntry entry, CleaningAction action)[] attributes;
      (XElement element, MetadataEntry[] entries, CleaningAction action)[] elements;
      try
      {
        var data = stream.GetData();
        if (data.Length == 0)
          return; // stream does not contain any metadata

        xmlDoc = XmpSerializer.ParseWithRepair(data);
      }
      catch (Exception exception) when (exception is XmlException || exception is InvalidOperationException)
      {
        HandleUnreadableMetadata(config, doc, report);
        return;
      }

      // Both iterators are lazy walks over the live tree, so they are materialized into arrays
      // before any node is removed or rewritten; editing during the walk would change what it
      // visits.
      attributes = AttributeValues(xmlDoc)
        .Select(p => (p.attribute, p.entry, config.Policy.GetAction(report.Path, p.entry)))
        .ToArray();
      // A list property gets one action, chosen from its first entry (ElementValues never yields
      // an empty array). That action is applied to the whole element and reported for every item.
      elements = ElementValues(xmlDoc)
        .Select(p => (p.element, p.entries, config.Policy.GetAction(report.Path, p.entries[0])))
        .ToArray();

      foreach (var (attribute, _, action) in attributes)
      {
        switch (action)
        {
          case CleaningAction.Preserve:
            break;

          case CleaningAction.Remove:
            attribute.Remove();
            break;

          case CleaningAction.StringReplace rep:
            attribute.SetValue(rep.Value);
            break;

          default:
            throw new InvalidOperationException("Unexpected clean action: " + action.GetType().Name);
        }
      }

      foreach (var (element, _, action) in elements)
      {
        switch (action)
        {
          case CleaningAction.Preserve:
            break;

          case CleaningAction.Remove:
            element.Remove();
            break;

          case CleaningAction.StringReplace rep:
            // For a list, the first rdf:li takes the replacement text and the rest are dropped.
            // For example, a three-author rdf:Seq becomes a single item holding the replacement
            // value.
            var inner = element.Element(RDF.Alt) ?? element.Element(RDF.Seq) ?? element.Element(RDF.Bag);
            if (inner != null)
            {
              var listItems = inner.Elements(RDF.li).ToList();
              if (listItems.Count > 0)
              {
                listItems[0].SetValue(rep.Value);
                listItems.Skip(1).Remove();
              }
            }
            else
            {
              // A plain property element has all of its child content replaced by the text value.
              element.SetValue(rep.Value);
            }
            break;

          default:
            throw new InvalidOperationException("Unexpected clean action: " + action.GetType().Name);
        }
      }

      // Reporting happens after the edits, with each entry paired to the action chosen for it
      // before editing began.
      foreach (var (_, entry, action) in attributes)
      {
        report.Add(entry, action);
      }

      foreach (var (_, entries, action) in elements)
      {
        foreach (var entry in entries)
        {
          report.Add(entry, action);
        }
      }

      // The packet is re-serialized and written back even when every action was Preserve.
      stream.ReplaceData(XmpSerializer.Serialize(xmlDoc));
    }

    /// <summary>
    /// Only a Remove action changes the document, by dropping the /Metadata key from the root. Any
    /// other action leaves the unreadable bytes untouched, and the outcome is reported either way.
    /// </summary>
    static void HandleUnreadableMetadata(Config config, QPdfDoc doc, FileCleaningBuilder report)
    {
      var action = config.Policy.GetAction(report.Path, CorruptedMetadata);
      if (action is CleaningAction.Remove)
      {
        doc.Root.RemoveKey("/Metadata");
      }

      report.Add(CorruptedMetadata, action);
    }

    static IEnumerable<XElement> FindRdfDescriptions(XDocument doc)
    {
      return doc.Root.Descendants(RDF.Description);
    }

    static IEnumerable<XElement> FindInterestingElements(XDocument doc)
    {
      return doc.Root
        .Descendants(null, e => FrameworkNames.Contains(e.Name))
        .Where(e => !FrameworkNames.Contains(e.Name));
    }

    static IEnumerable<(XAttribute attribute, MetadataEntry entry)> AttributeValues(XDocument doc)
    {
      foreach (var description in FindRdfDescriptions(doc))
      {
        foreach (var attr in description
          .Attributes()
          .Where(attr => !RdfAboutNames.Contains(attr.Name))
          .Where(attr => !attr.IsNamespaceDeclaration))
        {
          var entry = ToEntry(attr.Name, attr.Value, description);
          // Skips null entries and text entries with empty values. For example, pdf:Producer=""
          // yields nothing and is left in place by Clean.
          if (entry is MetadataEntry && HasValue(entry))
          {
            yield return (attr, entry);
          }
        }
      }
    }

    static IEnumerable<(XElement element, MetadataEntry[] entries)> ElementValues(XDocument doc)
    {
      foreach (var elem in FindInterestingElements(doc))
      {
        // Alt is checked before Seq and Bag, and only the first container found is read.
        var container = elem.Element(RDF.Alt) ?? elem.Element(RDF.Seq) ?? elem.Element(RDF.Bag);
        if (container != null)
        {
          // Each rdf:li becomes its own entry under the parent's name. For example, a dc:subject
          // Bag with two items gives two Subject entries.
          var entries = container.Elements(RDF.li)
            .Select(li => ToEntry(elem.Name, li.Value, elem))
            .WhereNotNull()
            .Where(HasValue)
            .ToArray();
          if (entries.Length == 0)
            continue;

          yield return (elem, entries);
        }
        else
        {
          var entry = ToEntry(elem.Name, elem.Value, elem);
          if (entry is MetadataEntry && HasValue(entry))
          {
            yield return (elem, new[] { entry });
          }
        }
      }
    }

    static bool HasValue(MetadataEntry e)
    {
      // Entries that are not text properties always count as having a value.
      return e is MetadataEntry.TextProperty tp ? !tp.Value.IsNullOrEmpty() : true;
    }

    static MetadataEntry ToEntry(XName name, string value, XElement context)
    {
      if (String2EntryConverters.TryGetValue(name, out var converter))
      {
        return converter(value);
      }

      // PDF/A identification and PDF version properties are ignored on purpose
      if (name.Namespace == PdfAId.Ns || RemovableProperties.Contains(name))
      {
        return null;
      }

      // A custom name uses the prefix the document binds to the namespace. For example, local name
      // Tool under prefix ex becomes "ex:Tool", and with no prefix it is just "Tool".
      string prefix = context.GetPrefixOfNamespace(name.Namespace);
      return new MetadataEntry.CustomProperty(prefix.IsNullOrEmpty() ? name.LocalName : prefix + ":" + name.LocalName, value);
    }
  }
}
