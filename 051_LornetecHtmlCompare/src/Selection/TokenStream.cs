using System.Collections.Generic;
using System.Linq;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Selection;

/// <summary>
/// Represents a flattened token stream to align HTML text to selection token stream.
/// </summary>
internal sealed class TokenStream
{
    private TokenStream(List<Token> tokens)
    {
        Tokens = tokens;
    }

    public IReadOnlyList<Token> Tokens { get; }

    public bool ContainsImageToken => Tokens.Any(t => t.Kind == TokenKind.Image);

    /// <summary>
    /// Emits one token per non-whitespace text char and one per image. Other elements add none.
    /// Origin keeps the element so a range can be mapped back.
    /// </summary>
    public static TokenStream FromDocument(HtmlDocument document)
    {
        var tokens = new List<Token>();
        var newDescendants = document.Body.Descendants();

        foreach (var element in newDescendants)
        {
            switch (element)
            {
                case HtmlTextElement textElement:
                {
                    string text = textElement.Value;

                    for (int i = 0; i < text.Length; i++)
                    {
                        char ch = text[i];
                        if (IsZeroWidthToken(ch))
                        {
                            continue;
                        }

                        // Invariant lowercasing keeps matching independent of the current culture.
                        tokens.Add(new Token(NormalizeCharacter(ch), textElement, TokenKind.Text));
                    }

                    break;
                }
                case HtmlImage image:
                {
                    // An image takes one index, like a single char.
                    tokens.Add(new Token(Token.ImageMarker, image, TokenKind.Image));
                    break;
                }
            }
        }

        return new TokenStream(tokens);
    }

    private static char NormalizeCharacter(char ch)
    {
        return char.ToLowerInvariant(ch);
    }

    private static bool IsZeroWidthToken(char ch)
    {
        // char.IsWhiteSpace does not count U+200B or U+FEFF, so they are listed explicitly.
        return char.IsWhiteSpace(ch) || ch == '\u200B' || ch == '\uFEFF';
    }
}

internal readonly record struct Token(
    char Value,
    HtmlElement Origin,
    TokenKind Kind)
{
    // Private Use Area char that is not likely to appear in document text; used
    // as an opaque placeholder for image tokens so their value semantics can't
    // accidentally collide with real text.
    public const char ImageMarker = '\uE000';
}
