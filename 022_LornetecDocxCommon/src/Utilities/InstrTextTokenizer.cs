using System.Collections;
using System.Text;

namespace Lornetec.Docx.Common.Utilities;

/// <summary>
/// One token of a field instruction: a plain argument (the field name, a bookmark, a quoted
/// string) or a switch such as <c>\* MERGEFORMAT</c> or <c>\l 2</c>.
/// </summary>
public abstract record InstrTextToken
{
    /// <summary>A plain argument; a quoted argument has its quotes removed.</summary>
    public sealed record Arg(string Text) : InstrTextToken;

    /// <summary>
    /// A switch: the character after the backslash, and the argument that follows it, or null when
    /// the next token is another switch or there is none.
    /// </summary>
    public sealed record Switch(char Flag, string? Text) : InstrTextToken;
}

/// <summary>
/// Breaks a field instruction (the joined w:instrText of a complex field) into tokens. Tokens are
/// separated by whitespace; a double-quoted string is one token, in which <c>\"</c> and <c>\\</c> stand
/// for a quote and a backslash; a backslash outside quotes starts a switch whose flag is the next character.
/// </summary>
public sealed class InstrTextTokenizer : IEnumerator<InstrTextToken>
{
    private readonly string _instrText;
    private int _position;
    private InstrTextToken? _current;

    public InstrTextTokenizer(string instrText)
    {
        _instrText = instrText ?? string.Empty;
    }

    public static IEnumerable<InstrTextToken> Tokenize(string instrText)
    {
        using var tokenizer = new InstrTextTokenizer(instrText);
        while (tokenizer.MoveNext())
        {
            yield return tokenizer.Current;
        }
    }

    public InstrTextToken Current =>
        _current ?? throw new InvalidOperationException("Enumeration is not positioned on a token.");

    object IEnumerator.Current => Current;

    public bool MoveNext()
    {
        SkipWhitespace();
        if (_position >= _instrText.Length)
        {
            _current = null;
            return false;
        }

        if (_instrText[_position] == '\\' && _position + 1 < _instrText.Length)
        {
            var flag = _instrText[_position + 1];
            _position += 2;

            // The switch takes the next token as its argument unless that token is another switch.
            SkipWhitespace();
            string? text = null;
            if (_position < _instrText.Length && _instrText[_position] != '\\')
            {
                text = ReadArgument();
            }

            _current = new InstrTextToken.Switch(flag, text);
            return true;
        }

        _current = new InstrTextToken.Arg(ReadArgument());
        return true;
    }

    public void Reset()
    {
        _position = 0;
        _current = null;
    }

    public void Dispose()
    {
    }

    private void SkipWhitespace()
    {
        while (_position < _instrText.Length && char.IsWhiteSpace(_instrText[_position]))
        {
            _position++;
        }
    }

    /// <summary>Reads a quoted string (without its quotes) or a run of characters up to whitespace.</summary>
    private string ReadArgument()
    {
        if (_instrText[_position] == '"')
        {
            var builder = new StringBuilder();
            _position++;
            while (_position < _instrText.Length && _instrText[_position] != '"')
            {
                if (_instrText[_position] == '\\' && _position + 1 < _instrText.Length
                    && (_instrText[_position + 1] == '"' || _instrText[_position + 1] == '\\'))
                {
                    _position++;
                }

                builder.Append(_instrText[_position]);
                _position++;
            }

            // Past the closing quote; an unclosed quote runs to the end of the text.
            _position = Math.Min(_position + 1, _instrText.Length);
            return builder.ToString();
        }

        var start = _position;
        while (_position < _instrText.Length && !char.IsWhiteSpace(_instrText[_position]))
        {
            _position++;
        }

        return _instrText.Substring(start, _position - start);
    }
}
