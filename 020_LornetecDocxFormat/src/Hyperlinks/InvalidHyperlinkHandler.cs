/*
 * Replaces link targets that cannot be parsed as URIs with a placeholder https URI that keeps the
 * original text, URL-encoded, in its query, both for the package's relationship-error callback and
 * for callers parsing targets themselves.
 */
using DocumentFormat.OpenXml.Packaging;
using System;
using System.Text.Encodings.Web;

namespace Lornetec.Docx.Format.Hyperlinks
{
    public sealed class InvalidHyperlinkHandler : RelationshipErrorHandler
    {
        public override string Rewrite(Uri partUri, string id, string uri)
        {
            return ToInvalidUri(uri).OriginalString;
        }

        public static Uri ToUriOrEncodeInvalid(string uri)
        {
            if (!Uri.TryCreate(uri, UriKind.RelativeOrAbsolute, out var result))
            {
                return ToInvalidUri(uri);
            }

            return result;
        }

        private static Uri ToInvalidUri(string invalidUri)
        {
            if (invalidUri == null)
            {
                // Null becomes a marker word because the encoder rejects null.
                invalidUri = "missing";
            }
            return new Uri($"https://invalid?original={UrlEncoder.Default.Encode(invalidUri)}");
        }
    }
}
