/*
 * Finds where each parsed content operator ends in the raw bytes, so single operators can be
 * replaced while all other bytes are copied unchanged. Ends tokenizes the bytes itself and returns
 * null whenever its own operator sequence, position check or operand count disagrees with the
 * parsed list. Splice builds on Ends, then re-parses its output and keeps it only if the operator
 * sequence matches what the replacements should produce. MayHoldInlineImage is a cheap byte scan,
 * while Symbols and Operations wrap PdfPig's content parser so parse failures become null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Graphics;
using UglyToad.PdfPig.Graphics.Operations;
using UglyToad.PdfPig.Logging;
using UglyToad.PdfPig.Parser;
using UglyToad.PdfPig.Tokenization.Scanner;
using UglyToad.PdfPig.Tokens;

namespace Lornetec.Bind.Pdf;

/// <summary>Operator byte spans for edit-preserving content rewrites.</summary>
internal static class OperatorSpans
{
    /// <summary>Exclusive end position of each operator; <c>null</c> if any span is ambiguous.</summary>
    public static int[] Ends(ReadOnlyMemory<byte> bytes, IReadOnlyList<IGraphicsStateOperation> ops)
    {
        var ends = new List<(string Op, int End)>();
        var span = bytes.Span;
        // pending counts operand tokens since the last operator, and a nonzero count at the end
        // means trailing operands, so the mapping is refused. hazard marks an operand string, also
        // inside an array, whose EncodedWith is nonzero.
        int pending = 0;
        bool hazard = false;
        try
        {
            var scanner = new CoreTokenScanner(new MemoryInputBytes(bytes),
                false, new StackDepthGuard(256),
                ScannerScope.None, null, true, false, false);
            while (scanner.MoveNext())
            {
                int p = (int)scanner.CurrentPosition;
                // When the byte before the position is whitespace or a delimiter, the scanner has
                // read one byte past the token. Stepping back makes p the operator's exclusive
                // end; for "q\nQ" a position of 2 becomes 1.
                if (p > 0 && p <= span.Length && WS(span[p - 1])) p--;
                var t = scanner.CurrentToken;
                if (t is OperatorToken op)
                {
                    // The bytes just before p must spell the operator, or the position cannot be
                    // trusted.
                    if (p < op.Data.Length
                        || Encoding.ASCII.GetString(span.Slice(p - op.Data.Length, op.Data.Length)) != op.Data)
                        return null;
                    // Text-showing operators that follow a flagged string operand are refused
                    // outright.
                    if (hazard && op.Data is "Tj" or "TJ" or "'" or "\"")
                        return null;
                    ends.Add((op.Data, p));
                    pending = 0; hazard = false; continue;
                }
                if (t is InlineImageDataToken)
                {
                    // The inline image data token yields two entries sharing one end, so the list
                    // can line up with an operation list that names ID and EI separately.
                    ends.Add(("ID", p));
                    ends.Add(("EI", p));
                    pending = 0; continue;
                }
                if (t is CommentToken) continue;
                pending++;
                hazard |= HasEncodedString(scanner.CurrentToken);
            }
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            return null;
        }

        // Same count and same operator names in order, or null; an extra trailing operand or a
        // missing operator both fail here.
        if (pending > 0 || ends.Count != ops.Count) return null;
        for (int i = 0; i < ops.Count; i++)
            if (ends[i].Op != ops[i].Operator) return null;
        return ends.Select(e => e.End).ToArray();
    }

    /// <summary>
    /// Each replacement covers the bytes from the previous operator's end (or 0) to the replaced
    /// operator's end, so its operands go with it. The new text is written after a newline. With
    /// ends [4, 10] and index 1 replaced: copy bytes 0–4, write "\n"+text, then copy from 10 on.
    /// </summary>
    public static byte[] Splice(ReadOnlyMemory<byte> bytes, IReadOnlyList<IGraphicsStateOperation> ops,
        SortedDictionary<int, string> replacements)
    {
        var ends = Ends(bytes, ops);
        if (ends == null) return null;
        var span = bytes.Span;
        var o = new List<byte>(span.Length + 64);
        int copied = 0;
        // SortedDictionary yields ascending indexes, which the running copied offset relies on.
        foreach (var (i, op) in replacements)
        {
            int start = i == 0 ? 0 : ends[i - 1];
            o.AddRange(span.Slice(copied, start - copied));
            o.AddRange(Encoding.ASCII.GetBytes("\n" + op));
            copied = ends[i];
        }
        o.AddRange(span.Slice(copied));

        // The expected sequence holds the original names where untouched and the parsed operators
        // of each replacement text elsewhere.
        var expected = new List<string>();
        for (int i = 0; i < ops.Count; i++)
        {
            if (!replacements.TryGetValue(i, out var op)) expected.Add(ops[i].Operator);
            else
            {
                var symbols = Symbols(Encoding.ASCII.GetBytes(op));
                if (symbols == null) return null;
                expected.AddRange(symbols);
            }
        }
        var bytes2 = o.ToArray();
        var actual = Symbols(bytes2);
        return actual != null && actual.SequenceEqual(expected) ? bytes2 : null;
    }

    /// <summary>True iff the content might contain an inline image.</summary>
    public static bool MayHoldInlineImage(ReadOnlySpan<byte> content)
    {
        // Returns true on a bare "ID" token and also on an unterminated literal or hex string. It
        // returns false only after walking the whole stream without finding one.
        int i = 0;
        while (i < content.Length)
        {
            byte b = content[i];
            if (b == '%') { while (i < content.Length && content[i] != '\r' && content[i] != '\n') i++; continue; }
            // Literal strings are skipped by nesting depth; a backslash skips the next byte so
            // escaped parentheses leave depth alone.
            if (b == '(')
            {
                int depth = 0;
                for (; i < content.Length; i++)
                {
                    if (content[i] == 0x5C) { i++; continue; }
                    if (content[i] == '(') depth++;
                    else if (content[i] == ')' && --depth == 0) break;
                }
                if (i >= content.Length) return true;
                i++; continue;
            }
            // A single '<' starts a hex string, skipped to the next '>'. "<<" falls to the
            // whitespace branch because '<' counts as a delimiter there.
            if (b == '<' && (i + 1 >= content.Length || content[i + 1] != '<'))
            {
                int end = content.Slice(i).IndexOf((byte)'>');
                if (end < 0) return true;
                i += end + 1; continue;
            }
            // Names are skipped whole, so "/ID" is never taken as the operator.
            if (b == '/')
            {
                for (i++; i < content.Length && !WS(content[i]); i++) { }
                continue;
            }
            if (WS(b)) { i++; continue; }
            // Any other run up to the next whitespace or delimiter byte is a bare token, and only
            // exactly "ID" counts.
            int tok = i;
            for (; i < content.Length && !WS(content[i]); i++) { }
            if (i - tok == 2 && content[tok] == 'I' && content[tok + 1] == 'D') return true;
        }
        return false;
    }

    /// <summary>Operator sequence of a content stream, or null when the stream does not parse.</summary>
    public static IReadOnlyList<string> Symbols(ReadOnlyMemory<byte> content)
    {
        var ops = Operations(content);
        return ops?.Select(o => o.Operator).ToList();
    }

    /// <summary>
    /// Parses with a logger that discards every message; any exception except out-of-memory yields
    /// null.
    /// </summary>
    public static IReadOnlyList<IGraphicsStateOperation> Operations(ReadOnlyMemory<byte> content)
    {
        try
        {
            var parser = new PageContentParser(
                ReflectionGraphicsStateOperationFactory.Instance,
                new StackDepthGuard(256), false);
            return parser.Parse(0, new MemoryInputBytes(content), new Quiet());
        }
        catch (Exception ex) when (ex is not OutOfMemoryException) { return null; }
    }

    private sealed class Quiet : ILog
    {
        public void Debug(string m) { }
        public void Debug(string m, Exception e) { }
        public void Warn(string m) { }
        public void Error(string m) { }
        public void Error(string m, Exception e) { }
    }

    /// <summary>
    /// Recurses into arrays, so strings inside a TJ operand array are checked too.
    /// </summary>
    private static bool HasEncodedString(IToken t) =>
        t is StringToken s ? s.EncodedWith != 0
        : t is ArrayToken a && a.Data.Any(HasEncodedString);

    /// <summary>
    /// PDF whitespace bytes plus the delimiter characters and '%', so names and bare tokens end at
    /// any of them.
    /// </summary>
    private static bool WS(byte b) =>
        b is 0 or 9 or 10 or 12 or 13 or 32 or 37 or 40 or 41 or 47 or 60 or 62 or 91 or 93 or 123 or 125;
}
