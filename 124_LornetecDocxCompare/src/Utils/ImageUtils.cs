/*
 * Extracts image identities from drawings and keeps drawing ids unique. GetRelationShipId reads
 * the first a:blip's relationship id. GetImageHash turns that id into a comparable key: a SHA-256
 * of the embedded part, or the target of an external link. EnsureUniqueDrawingIds rewrites the
 * wp:docPr and pic:cNvPr ids through the shared UniqueIdManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Schema;
using Lornetec.Opc;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

#nullable disable

namespace Lornetec.Docx.Compare.Utils
{
    internal static class ImageUtils
    {
        /// <summary>
        /// r:embed wins over r:link when both are present. First throws if the element contains no
        /// a:blip, and a blip with neither attribute raises KeyNotFoundException.
        /// </summary>
        public static (string relationshipId, bool isEmbedded) GetRelationShipId(this IReadOnlyXElement element)
        {
            IReadOnlyXElement blip = element.Descendants(XNames.A.blip).First();

            var embedAttribute = blip.Attributes(XNames.R.embed).FirstOrDefault();
            if (embedAttribute != null)
            {
                return (embedAttribute.Value, isEmbedded: true);
            }

            var linkAttribute = blip.Attributes(XNames.R.link).FirstOrDefault();
            if (linkAttribute != null)
            {
                return (linkAttribute.Value, isEmbedded: false);
            }

            throw new KeyNotFoundException("cannot find image relationship id");
        }


        /// <summary>
        /// For linked images the external target text stands in for a hash, so two links compare
        /// equal exactly when their targets match. A link id that is missing or not External
        /// throws, while a missing embedded part yields null.
        /// </summary>
        public static string? GetImageHash(this IReadOnlyDocxPart part, string relationshipId, bool isEmbedded)
        {
            if (isEmbedded)
            {
                // if we cannot find part, we assume it is a definition or it is not important
                return part.TryGetPartById(relationshipId, out var imagePart) ? GetHashFromImagePart(imagePart) : null;
            }

            if (part.TryGetReferenceRelationship(relationshipId, out var referenceRelationship)
                && referenceRelationship != null
                && referenceRelationship.TargetMode == OpcTargetMode.External)
            {
                return referenceRelationship.TargetText;
            }

            throw new DocxCompareException("external relationship doesn't exist");
        }

        /// <summary>
        /// Only the first docPr and the first cNvPr under the drawing have their unqualified id
        /// attribute rewritten, using the DrawingObjects id tracker.
        /// </summary>
        public static XElement UpdateDrawingIdsIfNecessary(XElement drawing, UniqueIdManager idManager)
        {
            Assert.That(drawing.Name == XNames.W.drawing, "drawing.Name == W.drawing");

            XElement ret = drawing.Clone();

            var docPr = ret.Descendants(XNames.WP.docPr).FirstOrDefault();
            if (docPr != null)
            {
                DrawingId id = DrawingId.From(docPr);
                docPr.Attribute("id").AssertNotNull().SetValue(idManager.DrawingObjects.UpdateIdIfNeeded(id));
            }

            var cNvPr = ret.Descendants(XNames.PIC.cNvPr).FirstOrDefault();
            if (cNvPr != null)
            {
                DrawingId id = DrawingId.From(cNvPr);
                cNvPr.Attribute("id").AssertNotNull().SetValue(idManager.DrawingObjects.UpdateIdIfNeeded(id));
            }

            return ret;
        }

        public static void EnsureUniqueDrawingIds(this XElement root, UniqueIdManager idManager)
        {
            // Walking in reverse document order handles nested drawings before the drawing that
            // encloses them, so an outer drawing's replacement clone already carries its inner
            // drawings' updated ids. ToArray fixes the list before the tree is edited.
            foreach (var drawing in root.Descendants(XNames.W.drawing).Reverse().ToArray())
            {
                drawing.AddAfterSelf(UpdateDrawingIdsIfNecessary(drawing, idManager));
                drawing.Remove();
            }
        }

        internal static string GetHashFromImagePart(IReadOnlyDocxPart part)
        {
            Assert.That(part.IsImagePart, "part.IsImagePart");

            using Stream partStream = part.GetStream();
            return GetHashFromStream(partStream);
        }

        /// <summary>
        /// The SHA-256 digest is returned as Base64, a 44-character string, so identical image
        /// bytes in both documents map to the same key.
        /// </summary>
        private static string GetHashFromStream(Stream stream)
        {
            using SHA256 sha = SHA256.Create();
            return Convert.ToBase64String(sha.ComputeHash(stream.AssertNotNull()));
        }
    }
}
