/*
 * Turns one page's content bytes into a list of operators, each with its operands and the byte
 * range it covers. Parse drives the work: it skips white-space and comments, then asks Next for
 * one token at a time. Next recurses into arrays and dictionaries and hands string and name bodies
 * to the decoding helpers. Non-keyword tokens are collected until a keyword closes them into an
 * op. Inline images are skipped whole by InlineImageEnd, and every malformed input throws
 * ContentSyntaxException.
 */
using System.Globalization;
using System.Text;

namespace Lornetec.Bind.Pdf;

/// <summary>Typed view of one operator instruction: its name, its operands and
/// the byte range it spans in the content.</summary>
internal sealed record ContentOp(
	string Name,
	IReadOnlyList<Operand> Operands,
	int Start,
	int End)
{
	/// <summary>
	/// Callers should pass the index of an operand that lexed as a number, because the lexer sets
	/// Number only for that kind.
	/// </summary>
	public double Num(int i) => Operands[i].Number;
}

/// <summary>
/// Every lexing failure in this class is reported with this exception, and its message names the
/// problem.
/// </summary>
internal sealed class ContentSyntaxException(string message) : Exception(message)
{
}

/// <summary>One page's concatenated content bytes as an operator sequence.
/// String operands carry their decoded text.</summary>
internal static class ContentLexer
{
	/// <summary>
	/// Expected operand counts; an operator missing from this table is accepted with any number of
	/// operands, so "re" with three numbers throws but an unlisted "Tf" passes.
	/// </summary>
	private static readonly Dictionary<string, int> Arity = new()
	{
		["m"] = 2, ["l"] = 2, ["c"] = 6, ["v"] = 4, ["y"] = 4, ["re"] = 4,
		["h"] = 0, ["cm"] = 6, ["w"] = 1, ["j"] = 1, ["M"] = 1, ["gs"] = 1,
		["cs"] = 1, ["CS"] = 1, ["Do"] = 1, ["sh"] = 1, ["BDC"] = 2, ["BMC"] = 1,
		["EMC"] = 0, ["q"] = 0, ["Q"] = 0, ["S"] = 0, ["s"] = 0, ["f"] = 0,
		["F"] = 0, ["f*"] = 0, ["B"] = 0, ["B*"] = 0, ["b"] = 0, ["b*"] = 0,
		["n"] = 0, ["W"] = 0, ["W*"] = 0, ["Tj"] = 1, ["TJ"] = 1, ["'"] = 1,
		["\""] = 3, ["BT"] = 0, ["ET"] = 0,
	};

	/// <summary>PDF 7.2.3 WHITE-SPACE.</summary>
	private static bool IsWhite(byte c) => c is 0 or 9 or 10 or 12 or 13 or 32;

	/// <summary>Terminates a token like white-space does (PDF 7.2.3).</summary>
	private static bool IsDelim(byte c) =>
		c is (byte)'%' or (byte)'(' or (byte)')' or (byte)'/' or (byte)'<'
		or (byte)'>' or (byte)'[' or (byte)']' or (byte)'{' or (byte)'}';

	/// <summary>Comments are white-space and legal between any two tokens.</summary>
	private static void SkipWhiteSpace(byte[] a, ref int b)
	{
		// A comment runs up to the next CR or LF without consuming it, and the following iteration
		// then skips that byte as white-space.
		while (b < a.Length)
		{
			if (IsWhite(a[b]))
			{
				b++;
				continue;
			}
			if (a[b] != (byte)'%')
			{
				return;
			}
			while (b < a.Length && a[b] is not ((byte)'\n' or (byte)'\r'))
			{
				b++;
			}
		}
	}

	/// <summary>
	/// Operands pile up until a keyword arrives; "1 0 0 1 10 20 cm" becomes one cm op with six
	/// numbers whose Start is the offset of the first "1".
	/// </summary>
	public static IReadOnlyList<ContentOp> Parse(byte[] data)
	{
		var ops = new List<ContentOp>();
		var operands = new List<Operand>();
		int p = 0;
		while (true)
		{
			SkipWhiteSpace(data, ref p);
			if (p >= data.Length)
			{
				break;
			}
			var token = Next(data, ref p, 0);
			// true, false and null lex as keywords but are operand values, so they join the
			// pending operands instead of ending an op.
			if (token.Kind != OperandKind.Keyword || token.Text is "true" or "false" or "null")
			{
				operands.Add(token);
				continue;
			}
			// An op's range begins at its first operand, so a replacement spanning Start..End
			// rewrites the operands along with the operator.
			int opStart = operands.Count > 0 ? operands[0].Start : token.Start;
			if (token.Text == "BI")
			{
				// The image body is opaque (8.9.7) and copies verbatim.
				int eiEnd = InlineImageEnd(data, token.End);
				ops.Add(new ContentOp("BI", [], opStart, eiEnd));
				// The scan resumes after EI so the image bytes are never lexed as tokens.
				p = eiEnd;
			}
			else
			{
				if (Arity.TryGetValue(token.Text, out int expected) && operands.Count != expected)
				{
					throw new ContentSyntaxException($"'{token.Text}' with {operands.Count} operands");
				}
				ops.Add(new ContentOp(token.Text, operands.ToArray(), opStart, token.End));
			}
			// Operands belong to exactly one operator, so the list is reset for the next op.
			operands.Clear();
		}
		// Content ending in "10 20" with no operator is refused instead of silently dropping the
		// values.
		if (operands.Count > 0)
		{
			throw new ContentSyntaxException("operands without an operator at end of content");
		}
		return ops;
	}

	/// <param name="depth">array/dict nesting so far; bounded so the walk
	/// cannot exhaust the stack.</param>
	private static Operand Next(byte[] a, ref int b, int depth)
	{
		// Nesting depth over 64 throws before the recursion can get deeper.
		if (depth > 64)
		{
			throw new ContentSyntaxException("operand nesting too deep");
		}
		int start = b;
		byte c = a[b];
		switch (c)
		{
			case (byte)'/':
			{
				b++;
				while (b < a.Length && !IsWhite(a[b]) && !IsDelim(a[b]))
				{
					b++;
				}
				return new Operand(OperandKind.Name, start, b) { Text = "/" + DecodeNameHashes(a, start + 1, b) };
			}
			case (byte)'(':
			{
				b = StringEnd(a, b, out string text);
				return new Operand(OperandKind.String, start, b) { Text = text };
			}
			// This guarded case must come before the plain '<' case, or "<<" would be taken as a
			// hex string.
			case (byte)'<' when (b + 1 < a.Length && a[b + 1] == (byte)'<'):
			{
				return Dict(a, ref b, depth);
			}
			case (byte)'<':
			{
				// A hex string ends at the first '>' anywhere after it; HexText then validates the
				// bytes in between.
				int close = Array.IndexOf(a, (byte)'>', b);
				if (close < 0)
				{
					throw new ContentSyntaxException("unterminated hex string");
				}
				b = close + 1;
				return new Operand(OperandKind.String, start, b) { Text = HexText(a, start + 1, close) };
			}
			case (byte)'[':
			{
				b++;
				var items = new List<Operand>();
				while (true)
				{
					SkipWhiteSpace(a, ref b);
					if (b >= a.Length)
					{
						throw new ContentSyntaxException("unterminated array");
					}
					if (a[b] == (byte)']')
					{
						break;
					}
					items.Add(Next(a, ref b, depth + 1));
				}
				b++;
				return new Operand(OperandKind.Array, start, b) { Items = items };
			}
			// A closing delimiter here has no matching opener, and '{' or '}' is not expected in
			// content.
			case (byte)')' or (byte)'>' or (byte)']' or (byte)'{' or (byte)'}':
			{
				throw new ContentSyntaxException($"unexpected '{(char)c}' at {b}");
			}
		}
		while (b < a.Length && !IsWhite(a[b]) && !IsDelim(a[b]))
		{
			b++;
		}
		string word = Encoding.Latin1.GetString(a, start, b - start);
		// A word starting with a digit, sign or '.' must parse as a number; "1.2.3" or "5x" throws
		// instead of becoming a keyword.
		if (word.Length > 0 && (char.IsDigit(word[0]) || word[0] is '+' or '-' or '.'))
		{
			// Leading '+' signs are dropped and doubled minus signs collapsed.
			string sign = word.TrimStart('+');
			// Strips one '-' per pass while the word starts with "--", so "--3" and "+-3" both
			// parse as -3.
			for (; sign.StartsWith("--", StringComparison.Ordinal); sign = sign[1..])
			{
			}
			if (!double.TryParse(sign, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
				CultureInfo.InvariantCulture, out double n))
			{
				throw new ContentSyntaxException($"bad number '{word}'");
			}
			return new Operand(OperandKind.Number, start, b) { Number = n };
		}
		return new Operand(OperandKind.Keyword, start, b) { Text = word };
	}

	/// <summary>
	/// Keys must be names and are stored in order, so duplicates are kept; KeyStarts holds each
	/// key's offset in step with Entries.
	/// </summary>
	private static Operand Dict(byte[] a, ref int b, int depth)
	{
		int start = b;
		b += 2;
		var entries = new List<KeyValuePair<string, Operand>>();
		var keyStarts = new List<int>();
		while (true)
		{
			SkipWhiteSpace(a, ref b);
			// Two bytes must remain for a closing ">>".
			if (b + 1 >= a.Length)
			{
				throw new ContentSyntaxException("unterminated dictionary");
			}
			if (a[b] == (byte)'>' && a[b + 1] == (byte)'>')
			{
				break;
			}
			var key = Next(a, ref b, depth + 1);
			if (key.Kind != OperandKind.Name)
			{
				throw new ContentSyntaxException("dictionary key is not a name");
			}
			SkipWhiteSpace(a, ref b);
			if (b >= a.Length)
			{
				throw new ContentSyntaxException("unterminated dictionary");
			}
			entries.Add(new KeyValuePair<string, Operand>(key.Text, Next(a, ref b, depth + 1)));
			keyStarts.Add(key.Start);
		}
		b += 2;
		return new Operand(OperandKind.Dict, start, b) { Entries = entries, KeyStarts = keyStarts };
	}

	/// <summary>End offset (exclusive) and unescaped text (7.3.4.2).</summary>
	private static int StringEnd(byte[] a, int b, out string text)
	{
		// Balanced parentheses inside the string are literal text; only a ')' at depth 0 ends it,
		// and the returned offset is just past it.
		var sb = new StringBuilder();
		int depth = 0;
		b++;
		while (b < a.Length)
		{
			byte ch = a[b++];
			switch (ch)
			{
				case (byte)'(':
				{
					depth++;
					sb.Append('(');
					break;
				}
				case (byte)')':
				{
					if (depth == 0)
					{
						text = sb.ToString();
						return b;
					}
					depth--;
					sb.Append(')');
					break;
				}
				// A backslash as the very last byte fails this guard, is appended literally, and
				// the loop then ends with "unterminated string".
				case (byte)'\\' when b < a.Length:
				{
					byte e = a[b++];
				switch (e)
				{
					case (byte)'n':
					{
						sb.Append('\n');
						break;
					}
					case (byte)'r':
					{
						sb.Append('\r');
						break;
					}
					case (byte)'t':
					{
						sb.Append('\t');
						break;
					}
					case (byte)'b':
					{
						sb.Append('\b');
						break;
					}
					case (byte)'f':
					{
						sb.Append('\f');
						break;
					}
					// Backslash plus CR, LF or CRLF is a line continuation and adds nothing to the
					// text.
					case (byte)'\r':
					{
						if (b < a.Length && a[b] == (byte)'\n')
						{
							b++;
						}
						break;
					}
					case (byte)'\n':
					{
						break;
					}
						default:
						{
							// Up to three octal digits: "\101" gives 65, "\0053" gives 5 followed
							// by '3', and "\777" (511) is masked to 255.
							if (e is >= (byte)'0' and <= (byte)'7')
							{
								int v = e - '0';
								int digits = 0;
								while (digits++ < 2 && b < a.Length && a[b] is >= (byte)'0' and <= (byte)'7')
								{
									v = v * 8 + a[b++] - '0';
								}
								sb.Append((char)(v & 0xff));
							}
							else
							{
								// An unknown escape drops the backslash, so "\(" and "\\" yield
								// "(" and "\".
								sb.Append((char)e);
							}

							break;
						}
					}

					break;
				}
				default:
				{
					// Each byte becomes the char with the same code, keeping the text
					// byte-for-byte.
					sb.Append((char)ch);
					break;
				}
			}
		}
		throw new ContentSyntaxException("unterminated string");
	}

	/// <summary>Hex string text. PDF 7.3.4.3: an odd final digit is taken as
	/// if it were followed by 0.</summary>
	private static string HexText(byte[] a, int start, int end)
	{
		// White-space between digits is skipped and any other non-hex byte throws; "<41 4>" yields
		// 0x41 then 0x40.
		var sb = new StringBuilder();
		int? high = null;
		for (int i = start; i < end; i++)
		{
			int v = HexValue(a[i]);
			if (v < 0)
			{
				if (!IsWhite(a[i]))
				{
					throw new ContentSyntaxException("bad hex string");
				}
				continue;
			}
			if (high is int h)
			{
				sb.Append((char)(h * 16 + v));
				high = null;
			}
			else
			{
				high = v;
			}
		}
		if (high is int last)
		{
			sb.Append((char)(last * 16));
		}
		return sb.ToString();
	}

	private static int HexValue(byte c) => c switch
	{
		>= (byte)'0' and <= (byte)'9' => c - '0',
		>= (byte)'A' and <= (byte)'F' => c - 'A' + 10,
		>= (byte)'a' and <= (byte)'f' => c - 'a' + 10,
		_ => -1,
	};

	/// <summary>Name escapes: '#' + two hex digits; anything else after
	/// a '#' is taken literally, '#' included.</summary>
	private static string DecodeNameHashes(byte[] a, int start, int end)
	{
		var sb = new StringBuilder();
		for (int i = start; i < end; i++)
		{
			// "#20" becomes a space, while "#2" at the end or "#zz" stays literal.
			if (a[i] == (byte)'#' && i + 2 < end && HexValue(a[i + 1]) >= 0 && HexValue(a[i + 2]) >= 0)
			{
				sb.Append((char)(HexValue(a[i + 1]) * 16 + HexValue(a[i + 2])));
				i += 2;
			}
			else
			{
				sb.Append((char)a[i]);
			}
		}
		return sb.ToString();
	}

	/// <summary>Offset just past the "EI" that ends the image: inside the data
	/// it must stand alone between white-space and a delimiter.</summary>
	private static int InlineImageEnd(byte[] a, int b)
	{
		// The inline image's dictionary tokens are read and discarded until the ID keyword.
		while (true)
		{
			SkipWhiteSpace(a, ref b);
			if (b >= a.Length)
			{
				throw new ContentSyntaxException("inline image without ID");
			}
			var k = Next(a, ref b, 1);
			if (k.Kind == OperandKind.Keyword && k.Text == "ID")
			{
				break;
			}
		}
		// The byte after ID is skipped without checking that it is white-space.
		b++; // ID is followed by a single white-space byte, then data.
		for (int i = b; i + 1 < a.Length; i++)
		{
			// EI counts only with white-space before it and white-space, a delimiter or the end of
			// content after it, so "EI" bytes inside the image data are usually passed over.
			if (a[i] == (byte)'E' && a[i + 1] == (byte)'I' && IsWhite(a[i - 1])
				&& (i + 2 == a.Length || IsWhite(a[i + 2]) || IsDelim(a[i + 2])))
			{
				return i + 2;
			}
		}
		throw new ContentSyntaxException("inline image without EI");
	}
}
