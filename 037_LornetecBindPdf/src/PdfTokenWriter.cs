/*
 * Appends the PDF syntax for one token to the caller's StringBuilder, recursing into arrays and
 * dictionaries so a whole property list comes out in one pass. ReplacementText.Rewrite uses it to
 * rebuild a BDC operator's operands, and numbers share ShowTextRewrite.Number's format.
 */
using System.Text;
using UglyToad.PdfPig.Tokens;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Text serialization of tokens for the spots that regenerate content-stream
/// text. Names re-encode '#XX' from their UTF-8 bytes, strings re-encode as
/// hex, and any other token refuses.
/// </summary>
internal static class PdfTokenWriter
{
    public static void Write(IToken token, StringBuilder sb)
    {
        switch (token)
        {
            case NameToken name:
                {
                    sb.Append('/');
                    foreach (byte b in Encoding.UTF8.GetBytes(name.Data))
                    {
                        // Only printable ASCII (0x21 to 0x7E) outside the delimiters and '#' stays
                        // literal; a space becomes #20, '#' becomes #23, and 'é' becomes #C3#A9.
                        if (b > 0x20 && b < 0x7F && ("()<>[]{}/%#").IndexOf((char)b) < 0)
                        {
                            sb.Append((char)b);
                        }
                        else
                        {
                            sb.Append($"#{b:X2}");
                        }
                    }
                    break;
                }
            case NumericToken number:
                sb.Append(ShowTextRewrite.Number(number.Double));
                break;
            case BooleanToken boolean:
                sb.Append(boolean.Data ? "true" : "false");
                break;
            case NullToken:
                sb.Append("null");
                break;
            case HexToken hex:
                sb.Append('<').Append(Convert.ToHexString(hex.Bytes.ToArray())).Append('>');
                break;
            case StringToken str:
                // Writing string bytes as hex avoids escaping parentheses and backslashes.
                sb.Append('<').Append(Convert.ToHexString(str.GetBytes())).Append('>');
                break;
            case ArrayToken array:
                sb.Append('[');
                foreach (IToken element in array.Data)
                {
                    Write(element, sb);
                    // Each element is followed by a space, so [1 2] comes out as "[1 2 ]", which
                    // is still valid syntax.
                    sb.Append(' ');
                }
                sb.Append(']');
                break;
            case DictionaryToken dictionary:
                sb.Append("<<");
                foreach ((string key, IToken value) in dictionary.Data)
                {
                    // Dictionary keys are plain strings, so they are wrapped as names to get the
                    // same escaping.
                    Write(NameToken.Create(key), sb);
                    sb.Append(' ');
                    Write(value, sb);
                    sb.Append(' ');
                }
                sb.Append(">>");
                break;
            default:
                // Any other token type stops the edit, and the step reports it under this reason
                // key.
                throw new RefusedException("unexpectedPropertyToken", token.GetType().Name);
        }
    }
}
