using System;
using System.Collections.Generic;
using System.Text;

namespace Lornetec.Utilities.NetStandard.Text
{
    /// <summary>
    /// Text with <c>{id}</c> placeholders, e.g. "Page {page} of {total}". An id is the non-empty text
    /// between a '{' and the next '}' with no '{' inside; any other brace is plain text.
    /// </summary>
    public static class TokenTemplate
    {
        public static IReadOnlyList<TemplateSegment> Parse(string template)
        {
            var segments = new List<TemplateSegment>();
            var literal = new StringBuilder();
            var i = 0;
            while (i < template.Length)
            {
                if (template[i] == '{')
                {
                    var close = template.IndexOf('}', i + 1);
                    var nextOpen = template.IndexOf('{', i + 1);
                    if (close > i + 1 && (nextOpen < 0 || nextOpen > close))
                    {
                        if (literal.Length > 0)
                        {
                            segments.Add(new TemplateSegment.Literal(literal.ToString()));
                            literal.Clear();
                        }

                        segments.Add(new TemplateSegment.Token(template.Substring(i + 1, close - i - 1)));
                        i = close + 1;
                        continue;
                    }
                }

                literal.Append(template[i]);
                i++;
            }

            if (literal.Length > 0)
            {
                segments.Add(new TemplateSegment.Literal(literal.ToString()));
            }

            return segments;
        }

        /// <summary>
        /// Writes the segments out, each placeholder whose id <paramref name="tokens"/> knows replaced by
        /// <paramref name="value"/> of its token; an unknown placeholder stays as written ("{id}").
        /// </summary>
        public static string Expand<TToken>(
            IReadOnlyList<TemplateSegment> segments,
            IReadOnlyDictionary<string, TToken> tokens,
            Func<TToken, string> value)
        {
            var text = new StringBuilder();
            foreach (var segment in segments)
            {
                switch (segment)
                {
                    case TemplateSegment.Literal literal:
                        text.Append(literal.Text);
                        break;
                    case TemplateSegment.Token token when tokens.TryGetValue(token.Id, out var known):
                        text.Append(value(known));
                        break;
                    case TemplateSegment.Token token:
                        text.Append('{').Append(token.Id).Append('}');
                        break;
                }
            }

            return text.ToString();
        }
    }
}
