using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using Lornetec.Utilities.NetStandard.Extensions;

#nullable enable

namespace Lornetec.Dms.Quaritra.Rest
{
    /// <summary>
    /// Internal helpers for composing Renvobex 365 host-API endpoint URIs and translating a failed
    /// response into an <see cref="QuaritraRestException"/>. The endpoints share scheme and authority
    /// with the tenant URL; only the path differs.
    /// </summary>
    internal static class QuaritraApi
    {
        /// <summary>
        /// Composes the absolute endpoint for a host-API path, preserving the tenant's scheme and
        /// authority and ignoring any path/query on the tenant URL itself.
        /// </summary>
        /// <param name="tenantUrl">The tenant URL whose scheme and authority the endpoint shares.</param>
        /// <param name="path">The host-API path to compose after <c>/api</c>.</param>
        /// <returns>The absolute endpoint URI.</returns>
        public static Uri Endpoint(Uri tenantUrl, string path)
        {
            var origin = new Uri(tenantUrl.GetLeftPart(UriPartial.Authority));
            // The leading slash makes the path absolute, so it replaces rather than appends to any
            // base path.
            return new Uri(origin, $"/api/{path}");
        }

        /// <summary>
        /// Builds the exception for a non-success response, carrying the HTTP status so a caller can
        /// distinguish a transient failure from a real one without parsing the message.
        /// </summary>
        /// <param name="endpoint">The endpoint whose request failed.</param>
        /// <param name="response">The failed response.</param>
        /// <param name="body">The response body, if any; folded into the message and truncated.</param>
        /// <returns>The request exception for the non-success response.</returns>
        public static QuaritraRestException Failure(Uri endpoint, HttpResponseMessage response, string body)
        {
            // TrimEnd drops the trailing space left when the snippet is empty, giving "... failed:
            // HTTP 500" with no dangling blank.
            return new QuaritraRestException(
                $"Renvobex 365 request to {endpoint} failed: HTTP {(int)response.StatusCode} {Snippet(body)}".TrimEnd(),
                response.StatusCode);
        }

        /// <summary>
        /// Collapses a response body to a short single-line snippet for inclusion in an error message,
        /// so a tenant's multi-line message cannot swamp a log line.
        /// </summary>
        /// <param name="body">The raw response body.</param>
        /// <returns>The whitespace-collapsed body truncated to 300 characters, or empty when null/blank.</returns>
        private static string Snippet(string? body)
        {
            if (string.IsNullOrWhiteSpace(body)) return string.Empty;
            // Runs of whitespace, including newlines, become single spaces before truncation, so
            // the 300-character limit counts visible text.
            return StringExtensions.Truncate(Regex.Replace(body, @"\s+", " ").Trim(), 300);
        }
    }
}
