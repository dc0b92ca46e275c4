/*
 * Helpers for moving XML and relationships between package parts. ToXDocument parses a part's
 * stream into an XML tree. EnsureRelationship finds or creates a relationship on this part with
 * the same type, mode and destination as a given one. RewriteRelationshipIds uses it to remap the
 * r:id attributes in a copied XML fragment to ids that are valid on this part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using XDocument = Lornetec.Xml.XDocument;
using ModelRelationship = Lornetec.Docx.Model.Packaging.ModelRelationship;

namespace Lornetec.Docx.Model.Extensions
{
    public static class ModelPartContextExtensions
    {
        public static XDocument? ToXDocument(this IModelPartContext part)
        {
            using var stream = part.OpenRead();
            // An empty part has no XML to parse, so null is returned in place of a document.
            if (stream.Length == 0)
            {
                return null;
            }

            using var reader = XmlReader.Create(stream);
            return XDocument.Load(reader);
        }

        public static string EnsureRelationship(
            this IModelPartContext part,
            ModelRelationship relationship)
        {
            // The incoming id is kept only if this part already uses it for the same target; an id
            // that clashes with a different target falls through to the search below.
            if (part.TryGetRelationship(relationship.Id, out var existing) &&
                existing != null &&
                SameRelationshipTarget(existing, relationship))
            {
                return existing.Id;
            }

            var reusable =
                part.Relationships.FirstOrDefault(candidate =>
                    SameRelationshipTarget(candidate, relationship));

            // Example: incoming rId5 points to image1, this part's rId5 points to a header and its
            // rId9 to image1, so rId9 is returned; with no match the relationship and its target
            // are copied and the new id is returned.
            return reusable?.Id ?? part.CopyRelationshipAndTarget(relationship);
        }

        public static void RewriteRelationshipIds(
            this IModelPartContext part,
            XElement xml,
            IReadOnlyDictionary<string, ModelRelationship> relatedParts)
        {
            // Every related part is ensured up front, even if no attribute in the fragment
            // references its key.
            var relationshipMap = relatedParts.ToDictionary(
                pair => pair.Key,
                pair => part.EnsureRelationship(pair.Value),
                StringComparer.Ordinal);

            var attributes = xml.Descendants()
                .SelectMany(d => d.Attributes(XNames.R.id));
            foreach (var attr in attributes)
            {
                // Ids missing from the map, and ids that map to themselves, are left unchanged.
                if (!relationshipMap.TryGetValue(attr.Value, out var replacementId) ||
                    replacementId == attr.Value)
                {
                    continue;
                }

                attr.SetValue(replacementId);
            }
        }

        public static bool SameExternalTarget(
            this ModelRelationship left,
            ModelRelationship right)
        {
            var leftExternal = left.ExternalUri;
            var rightExternal = right.ExternalUri;
            // When only one side has an external URI, the comparison falls back to the Target
            // values.
            if (leftExternal is not null && rightExternal is not null)
            {
                return leftExternal == rightExternal;
            }

            return left.Target == right.Target;
        }

        private static bool SameRelationshipTarget(ModelRelationship a, ModelRelationship b)
        {
            if (a.RelationshipType != b.RelationshipType || a.TargetMode != b.TargetMode)
            {
                return false;
            }

            if (a.TargetMode == ModelRelationshipTargetMode.External)
            {
                return SameExternalTarget(a, b);
            }

            // Internal relationships with resolved parts compare those parts; if exactly one side
            // has a part they differ, and if neither does, the Target strings decide.
            if (a.TargetPart != null && b.TargetPart != null)
            {
                return a.TargetPart.IsSamePart(b.TargetPart);
            }

            return a.TargetPart == null && b.TargetPart == null && a.Target == b.Target;
        }
    }
}
