using System;
using System.Text.Encodings.Web;
using DocumentFormat.OpenXml.Packaging;

namespace Lornetec.Docx.Model {
    
    /// <summary>
    /// Converts invalid URIs in hyperlink relationships to encoded URIs to prevent
    /// <see cref="Uri"/> exceptions.
    ///
    /// Example: https://www.goo gle.com/ => https://invalid?original=https%3A%2F%2Fwww.goo%20gle.com%2F
    /// </summary>
    public sealed class InvalidHyperlinkHandler : RelationshipErrorHandler {
        
        /// <summary>
        /// Called for a relationship whose address failed to parse; every such address is replaced
        /// by the encoded placeholder, whatever the part or id.
        /// </summary>
        public override string Rewrite(Uri partUri, string id, string uri) {
            return ToInvalidUriWorkaround(uri).OriginalString;
        }

        /// <summary>
        /// Returns the parsed address when it is valid, relative or absolute; only unparseable text
        /// becomes the placeholder.
        /// </summary>
        public static Uri ToUriOrEncodeInvalid(string uri) {
            return Uri.TryCreate(uri, UriKind.RelativeOrAbsolute, out var created)
                ? created
                : ToInvalidUriWorkaround(uri);
        }
        
        private static Uri ToInvalidUriWorkaround(string invalidUri) {
            // A null address is encoded as "missing" so the placeholder is still built.
            invalidUri ??= "missing";
            return new Uri("https://invalid?original=" + UrlEncoder.Default.Encode(invalidUri));
        }
    }
    
}
