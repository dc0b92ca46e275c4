/*
 * Extension methods on OpenXmlPart that load a part's stream into an XDocument, check whether a
 * given part is one of its direct child parts, and check whether it holds a hyperlink relationship
 * matching on id, URI, external flag and type.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Extensions {
    
    public static class OpenXmlPartExtensions {
        
        /// <summary>
        /// Gets an in memory abstract representation of the xml associated to a given OpenXmlPart.
        /// </summary>
        /// <param name="part">The part from which to populate the xml document.</param>
        public static XDocument ToXDocument(this OpenXmlPart part) {
            using (var docStream = part.GetStream()) {
                
                // An empty stream returns null without trying to parse, so callers must check for
                // null.
                if (docStream.Length == 0) {
                    return null;
                }
                using (XmlReader xmlReader = XmlReader.Create(docStream)) {
                    return XDocument.Load(xmlReader);
                }
            }
        }

        public static bool Contains(this OpenXmlPart part, OpenXmlPart subPart) {
            // Only direct child parts are checked, not parts nested below them.
            return part.Parts.Any(pair => subPart == pair.OpenXmlPart);
        }

        public static bool HasRelationship(this OpenXmlPart part, HyperlinkRelationship relationship) {
            // All four properties must match, so a relationship with the same id but a different
            // target URI counts as absent.
            return part.HyperlinkRelationships.Any(rel =>
                rel.Id == relationship.Id
                && rel.Uri == relationship.Uri
                && rel.IsExternal == relationship.IsExternal
                && rel.RelationshipType == relationship.RelationshipType);
        }

    }

}
