/*
 * Finds or creates the parts of a WordprocessingML package and writes XML trees into them.
 * GetOrAddMainPart reaches the main document part through the package-level officeDocument
 * relationship. GetOrAddRelatedPart and GetRelatedParts follow relationships owned by a given part
 * and pair each hit with its relationship id as a RelatedPart. New parts and replaced parts are
 * both written through ToStream, which turns an element into a rewound UTF-8 stream that lives
 * only for the duration of the package call.
 */
using System.Text;
using Lornetec.Docx.Schema;
using Lornetec.Opc;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Packaging;

internal static class ModelPackage
{
  internal static OpcPart GetOrAddMainPart(OpcPackage package)
  {
      const string documentPartName = "/word/document.xml";
      const string documentContentType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml";
      foreach (var relationship in package.GetRelationships(OpcRelationshipSource.Package))
    {
        if (relationship.TypeMatches(
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument"))
        {
            // A relationship whose target does not resolve to an existing part is passed over, so
            // a dangling officeDocument link leads to a new part being created.
            if (relationship.ResolvedPartName is { } name
                && package.TryGetPart(name, out var existingPart))
            {
                return existingPart;
            }
        }
      }

      var partName = package.AllocatePartName(OpcPartName.Parse(documentPartName), null);
      // A fresh main part starts as a w:document holding only an empty w:body.
      var bodyElement = new XElement(XNames.W.document, new XElement(XNames.W.body));
      var part = AddXmlPart(package, partName, documentContentType, bodyElement);
      package.AddRelationship(
          OpcRelationshipSource.Package,
          package.NextRelationshipId(OpcRelationshipSource.Package),
          "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument",
          part.Name.ZipEntryName,
          OpcTargetMode.Internal);
      return part;
  }

  /// <summary>
  /// Returns the first related part of the given type that resolves, otherwise creates one from
  /// partElement and links it from source.
  /// </summary>
  internal static RelatedPart GetOrAddRelatedPart(OpcPart source, string relationshipType, string partName, string contentType, XElement partElement)
  {
      var ownerSource = OpcRelationshipSource.ForPart(source.Name);
      foreach (var relationship in source.Owner.GetRelationships(ownerSource))
      {
        if (!relationship.TypeMatches(relationshipType))
        {
            continue;
        }

        if (relationship.ResolvedPartName is { } name
            && source.Owner.TryGetPart(name, out var existingPart))
        {
            return new RelatedPart(relationship.Id, existingPart);
        }
      }

      var newName = source.Owner.AllocatePartName(OpcPartName.Parse(partName), null);
      var newPart = AddXmlPart(source.Owner, newName, contentType, partElement);
      // Reached only when no relationship of this type resolves; the target is stored relative to
      // the source part's name.
      var target = ownerSource.MakeRelativeTarget(newPart.Name);
      var relationshipId = source.Owner.NextRelationshipId(ownerSource);
      var added = source.Owner.AddRelationship(
          ownerSource,
          relationshipId,
          relationshipType,
          target,
          OpcTargetMode.Internal);
      return new RelatedPart(added.Id, newPart);
  }

  internal static RelatedPart[] GetRelatedParts(OpcPart source, string relationshipType)
  {
      var ownerSource = OpcRelationshipSource.ForPart(source.Name);

      return [.. source.Owner
          .GetRelationships(ownerSource)
          .Where(candidate => candidate.TypeMatches(relationshipType))
          .Select(candidate =>
          {
              // Unresolvable relationships map to null here and are dropped by OfType, so the
              // result can be shorter than the count of matching relationships, and empty when
              // none resolve.
              if (candidate.ResolvedPartName is not { } name || !source.Owner.TryGetPart(name, out var part))
              {
                  return null;
              }

              return new RelatedPart(candidate.Id, part);
          })
          .OfType<RelatedPart>()
          ];
  }

  internal static void ReplaceXml(OpcPart part, XElement root)
  {
      // The stream is disposed when this method returns, so its contents are only available during
      // the ReplacePart call.
      using var stream = ToStream(root);
      part.Owner.ReplacePart(part.Name, stream, null);
  }

  private static OpcPart AddXmlPart(OpcPackage package, OpcPartName partName, string contentType, XElement root)
  {
      using var stream = ToStream(root);
      return package.AddPart(partName, contentType, stream);
  }

  private static MemoryStream ToStream(XElement root)
  {
      var stream = new MemoryStream();
      // UTF-8 without a byte order mark; CloseOutput false keeps the MemoryStream open after the
      // writer is disposed, so it can still be rewound and returned.
      var settings = new System.Xml.XmlWriterSettings
      {
          Encoding = new UTF8Encoding(false),
          CloseOutput = false,
      };
      using (var writer = System.Xml.XmlWriter.Create(stream, settings))
      {
          root.Save(writer);
      }
      // Rewinding lets the consumer read from the start instead of from the end of what was
      // written.
      stream.Position = 0;
      return stream;
  }

  internal sealed record RelatedPart(string RelationshipId, OpcPart Part);
}
