using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Lornetec.Utilities.NetStandard.Text {
    // Redacts secrets out of links and tokens before they are logged:
    //  - in a lornetec:// deep link, password query parameters are masked and a nested `url` parameter
    //    keeps only its scheme, authority and path up to the last colon;
    //  - an quaritra value, plain or with percent-encoded colons, keeps its first six colon-delimited
    //    segments and has the rest masked.
    public static class LinkRedaction {
        public const string Mask = "REDACTED";
        private static readonly string[] Secret = {"oldpassword", "newpassword"};
        // An quaritra value whose colons may be percent-encoded ('%3A', '%253A', '%25253A').
        // Matched anywhere in the string rather than just when it leads it: the value routinely sits inside
        // punctuation, followed by more arguments or closing quotes and brackets.
        private static readonly Regex UrlEncodedQuaritraValue = new Regex(
            @"(quaritra(?:(?::|%(?:25){0,2}3A)(?:[^:%""&\r\n]|%(?!(?:25){0,2}3A))*){5}(?::|%(?:25){0,2}3A))[^""\s&,;'\]\})]+",
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex QuaritraToken = new Regex(
            @"\Aquaritra:[A-Za-z0-9_\-=]*:", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        public static string ForLog(string value) {
            int index = value.IndexOf('?');
            if (index < 0 || !value.StartsWith("lornetec://", StringComparison.OrdinalIgnoreCase))
                return RedactUrlEncodedTokens(value);

            // Parameters without '=' and names other than the password names and "url" pass
            // through unchanged; empty pieces from "&&" keep their place in the join.
            IEnumerable<string> parts = value.Substring(index + 1).Split('&').Select(part => {
                int equals = part.IndexOf('=');
                if (equals < 0) return part;
                string name = part.Substring(0, equals);
                if (Secret.Contains(name, StringComparer.OrdinalIgnoreCase)) return name + "=" + Mask;
                if (name.Equals("url", StringComparison.OrdinalIgnoreCase)) {
                    // The nested URL is unescaped before parsing and escaped again, so its own
                    // query and colons stay inside this single parameter.
                    string decoded = RedactUrl(Uri.UnescapeDataString(part.Substring(equals + 1)));
                    return name + "=" + Uri.EscapeDataString(decoded);
                }
                return part;
            });
            // Token masking still runs on the rebuilt link, since tokens can sit in any parameter.
            return RedactUrlEncodedTokens(value.Substring(0, index + 1) + string.Join("&", parts));
        }

        // Each argument is an independent string that may or may not carry a token, so redact each the same way.
        public static string ForLog(IEnumerable<string> args) =>
            string.Join(" ", args.Select(ForLog));

        // The token's leading "quaritra:{id}:" part stays visible; everything after it is masked.
        public static string ForQuaritraToken(string token) {
            Match match = QuaritraToken.Match(token);
            // Anything that does not start with "quaritra:{id}:" is masked whole, so no part of an
            // unknown format is logged.
            if (!match.Success) return Mask;
            return match.Value + Mask;
        }

        // Keeps the scheme, authority and the path up to its last colon; the remainder of the path is masked
        // and any query or fragment collapses to a single masked query. Values that are not absolute URIs are
        // masked whole.
        private static string RedactUrl(string value) {
            if (!Uri.TryCreate(value, UriKind.Absolute, out Uri uri)) return Mask;
            string path = uri.AbsolutePath;
            // Only a colon in the path splits kept from masked; a path without one, such as
            // "/a/b", is kept whole.
            int colon = path.LastIndexOf(':');
            string redactedPath = colon < 0 ? path : path.Substring(0, colon + 1) + Mask;
            // A fragment alone still yields "?REDACTED", so a "#" never appears in the result.
            string query = uri.Query.Length > 0 || uri.Fragment.Length > 0 ? "?" + Mask : "";
            return uri.GetLeftPart(UriPartial.Authority) + redactedPath + query;
        }

        /// <summary>
        /// Group 1 keeps "quaritra" plus five segments and the sixth colon, in any of the three
        /// encodings; the rest up to a quote, whitespace, '&amp;', ',', ';', apostrophe or closing
        /// bracket is masked.
        /// </summary>
        private static string RedactUrlEncodedTokens(string value) =>
            UrlEncodedQuaritraValue.Replace(value, "$1" + Mask);
    }
}
