/*
 * Turns plain text into a minimal HTML document with one paragraph per input line. Each line is
 * HTML-encoded and wrapped in a span inside a p. Empty or null input gives an empty body.
 */
#pragma warning disable

namespace Lornetec.Html.Compare.Utils
{
    using System.Net;
    using System.Text;

    internal static class PlainTextToHtmlConverter
    {
        public static string Convert(string text)
        {
            // Null and empty both give a body with no paragraphs at all.
            if (string.IsNullOrEmpty(text))
            {
                return "<html><body></body></html>";
            }

            // Normalize newlines so \r\n doesn't lead to empty lines.
            var normalizedText = text
                                 .Replace("\r\n", "\n")
                                 .Replace("\r", "\n");
            // A trailing newline yields a final empty line, so "a\n" produces two paragraphs.
            var lines = normalizedText.Split('\n');
            var htmlBuilder = new StringBuilder();
            htmlBuilder.Append("<html><body>");
            foreach (var line in lines)
            {
                // Encoding makes characters such as < and & show as text instead of markup.
                var encodedLine = WebUtility.HtmlEncode(line);
                htmlBuilder.Append("<p><span>");
                htmlBuilder.Append(encodedLine);
                htmlBuilder.Append("</span></p>");
            }

            htmlBuilder.Append("</body></html>");
            return htmlBuilder.ToString();
        }
    }
}
