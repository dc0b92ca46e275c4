using Lornetec.CDiff;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Math;
using Lornetec.Utilities.NetStandard.Extensions;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;


namespace Lornetec.Docx.Compare.Math;

internal class TreeEncoder<T> where T : IDocxContent
{
    /// <summary>
    /// Maps each encoded node to its slice of the encoding, so a subtree's encoding is a contiguous
    /// substring of its parent's.
    /// </summary>
    private readonly ConditionalWeakTable<IDocxContent, Range> _documentContentToRange;

    private readonly TreeEncoderContext  _context;

    private readonly string _encodedContent;

    public TreeEncoder(T math, TreeEncoderContext context)
    {
        _documentContentToRange = new ConditionalWeakTable<IDocxContent, Range>();
        _context = context;
        // The whole tree is encoded once here, so every lookup afterwards is only a span slice.
        _encodedContent = Encode(math, new StringBuilder()).ToString();
    }

    /// <summary>
    /// get the string encoding of the element
    /// </summary>
    /// <param name="content">The document content</param>
    /// <returns>the string encoding</returns>
    public ReadOnlySpan<char> GetStringEncoding(IDocxContent content)
    {
        if (!TryGetStringEncoding(content, out var encodedMatch))
        {
            throw new MathCompareException($"cannot find encoding for {content}");
        }

        return encodedMatch;
    }

    public bool TryGetStringEncoding(IDocxContent content, out ReadOnlySpan<char> encoding)
    {
        if (_documentContentToRange.TryGetValue(content, out var r))
        {
            // Start and End are half-open offsets into the full encoding, so a node that appended
            // nothing yields an empty span rather than a failure.
            encoding = _encodedContent.AsSpan()[r.Start..r.End];
            return true;
        }

        // A null array converts to an empty span, so callers must rely on the return value, not
        // the span.
        encoding = null;
        return false;
    }

    /// <summary>
    /// Encodes a tree into a string. This encoding replaces non-text nodes with special characters to facilitate
    /// fast comparison.
    /// </summary>
    /// <param name="content">The document content to encode</param>
    /// <param name="stringBuilder">A stringBuilder that the encoding is stored in</param>
    /// <param name="hash">the hash code of its parent</param>
    /// <returns>the string builder containing the new characters appended</returns>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    private StringBuilder Encode(IDocxContent content, StringBuilder stringBuilder, int hash = 0)
    {
        // Capture the current position before appending
        int start = stringBuilder.Length;

        switch (content)
        {
            case MathText mathInt:
                // Each character is encoded together with its parent path hash, so the same letter
                // under a fraction and under a radical gets different codes and cannot falsely
                // match.
                mathInt.Value.Select(c => _context.GetCharacter(c, hash)).ForEach(c => stringBuilder.Append(c));
                break;
            case DocxContentContainer mathDocx:
                // Folds this container's type into the path hash passed to its children, so the
                // code depends on the full chain of ancestor types.
                var newHash = (hash, mathDocx.GetType()).GetHashCode();
                foreach (var element in mathDocx.Elements())
                {
                    Encode(element, stringBuilder, newHash);
                }

                break;
            case IDocxContent when content.IsZeroWeightNode():
                // Zero-weight nodes all append the same single marker, so they align with each
                // other but cannot match math text.
                stringBuilder.Append('✿');
                break;
            case IStyledRunContent _:
            case UnhandledParagraphContent _:
            case UnhandledBlockContent _:
                // These return early without recording a range, so they have no encoding and Score
                // treats them as unmatched.
                return stringBuilder;
            default:
                // Any other content type is a contract violation for the encoder, not something to
                // skip.
                throw new ArgumentOutOfRangeException(nameof(content));
        }

        // Capture the end position after appending
        int end = stringBuilder.Length;

        // Recorded after the children so the range covers everything they appended; Add throws if
        // the same node instance is encoded twice.
        _documentContentToRange.Add(content, new Range(start, end));
        return stringBuilder;
    }
    
    private record Range(int Start, int End);
}
