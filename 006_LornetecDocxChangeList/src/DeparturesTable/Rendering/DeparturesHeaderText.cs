using System.Collections.Generic;
using System.Text;

using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Utilities.NetStandard.Text;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering
{
    internal static class DeparturesHeaderText
    {
        /// <summary>
        /// Replaces the tokens of a header template (eg `{section}`), keeping the literal
        /// text as parsed. Mixed modes by intent: a document-side token - one a departure
        /// document defines (eg the shared `{item}`) - substitutes the departure's document
        /// value, where header literal text is a shared label it cannot override; a
        /// departures-side token takes the matched field's <see cref="DepartureField.Header"/>;
        /// unknown tokens survive as braced text for a silent late-binding no-op. Null when no
        /// token substituted, so the caller skips the write entirely.
        /// </summary>
        public static string? Expand(string text, IReadOnlyDictionary<string, string> documentValues)
        {
            var result = new StringBuilder();
            var substituted = false;
            foreach (var segment in TokenTemplate.Parse(text))
            {
                switch (segment)
                {
                    case TemplateSegment.Literal literal:
                        result.Append(literal.Text);
                        break;
                    // Document values are checked first, so a document-side id shadows a
                    // departures field with the same id.
                    case TemplateSegment.Token { Id: var id } token
                        when documentValues.TryGetValue(id, out var documentValue):
                        result.Append(documentValue);
                        substituted = true;
                        break;
                    case TemplateSegment.Token { Id: var id } token
                        when DepartureFields.ById.TryGetValue(id, out var entry):
                        result.Append(entry.Header());
                        substituted = true;
                        break;
                    // An unknown token does not set substituted; a header with only unknown tokens
                    // or plain text returns null.
                    case TemplateSegment.Token token:
                        result.Append('{').Append(token.Id).Append('}');
                        break;
                }
            }
            // For example, "Section {x}" with x unknown yields null rather than the unchanged
            // text.
            return substituted ? result.ToString() : null;
        }
    }
}
