/*
 * Rewrites an ECMAScript regex pattern into a .NET pattern in a single left-to-right pass, and can
 * compile the result. TranslateMemoized checks a process-wide memo keyed by pattern and both
 * flags, and on a miss runs a fresh Translator. The Translator walks the source with one cursor,
 * m_Index, and appends .NET text to m_Result as it consumes each atom, group, escape or bracket
 * class. Ignore-case is never passed to .NET as an option: literals and classes are built through
 * case variants, and backreferences get an inline (?i:) wrapper. Group names are gathered before
 * the walk starts, so backreferences resolve even when they come before their group.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Lornetec.Bind.Text;

// Translates an ECMAScript regex pattern into the .NET regex dialect, so that a pattern
// written for JavaScript matches the same text under System.Text.RegularExpressions.
//
// Translated patterns are memoised per pattern and flags. Translated character classes,
// class escapes and escaped code points are cached in their own maps.
internal static class DotNetRegexTranslator
{
	// The pattern memo map is cleared wholesale once it crosses this cap, so a host that
	// keeps producing one-off patterns does not grow it without bound.
	const int CacheCap = 256;

	/// <summary>
	/// Maps each accepted property name to its category array; a short name and its long aliases
	/// share one array instance.
	/// </summary>
	private static readonly Dictionary<string, UnicodeCategory[]> UnicodeCategories = BuildUnicodeCategoryMap();
	/// <summary>
	/// Memo of whole translated patterns; TranslateMemoized is the only code that reads or clears
	/// it.
	/// </summary>
	private static readonly ConcurrentDictionary<(string Pattern, bool IgnoreCase, bool Multiline), string> Cache = new();
	/// <summary>
	/// Keyed by the raw source text of a bracket class or class escape, such as "[a-z]" or "\d", so
	/// the same text under the same flags is reused across patterns; nothing clears this map.
	/// </summary>
	private static readonly ConcurrentDictionary<(string Pattern, bool IgnoreCase, bool Multiline), string> ClassCache = new();
	/// <summary>
	/// Holds the output of EscapeCodePoint per code point and flag pair.
	/// </summary>
	private static readonly ConcurrentDictionary<(int Codepoint, bool IgnoreCase, bool Multiline), string> CodepointEscapes = new();

	// Builds a compiled .NET regex from an ECMAScript pattern.
	public static Regex CreateCompiled(string jsPattern, bool ignoreCase, bool multiline)
	{
		// Only Compiled and CultureInvariant are passed, because both flags are already encoded in
		// the translated text.
		return new Regex(
			TranslateMemoized(jsPattern, ignoreCase, multiline),
			RegexOptions.Compiled | RegexOptions.CultureInvariant);
	}

	public static string TranslateMemoized(string jsPattern, bool ignoreCase, bool multiline)
	{
		// The cap is checked before insertion, so the map can reach 257 entries; adding a 258th
		// distinct key empties it first, while a key that is already present never triggers a
		// clear.
		if (Cache.Count > CacheCap && !Cache.ContainsKey((jsPattern, ignoreCase, multiline)))
		{
			Cache.Clear();
		}

		return Cache.GetOrAdd((jsPattern, ignoreCase, multiline), static key =>
			new Translator(key.Pattern, key.IgnoreCase, key.Multiline).Translate());
	}

	private static Dictionary<string, UnicodeCategory[]> BuildUnicodeCategoryMap()
	{
		// General category names and aliases accepted inside \p{...} and \P{...}; any
		// other name throws.
		var letters = Unicode(
			UnicodeCategory.UppercaseLetter,
			UnicodeCategory.LowercaseLetter,
			UnicodeCategory.TitlecaseLetter,
			UnicodeCategory.ModifierLetter,
			UnicodeCategory.OtherLetter);
		var marks = Unicode(
			UnicodeCategory.NonSpacingMark,
			UnicodeCategory.SpacingCombiningMark,
			UnicodeCategory.EnclosingMark);
		var numbers = Unicode(
			UnicodeCategory.DecimalDigitNumber,
			UnicodeCategory.LetterNumber,
			UnicodeCategory.OtherNumber);
		var punctuation = Unicode(
			UnicodeCategory.ConnectorPunctuation,
			UnicodeCategory.DashPunctuation,
			UnicodeCategory.OpenPunctuation,
			UnicodeCategory.ClosePunctuation,
			UnicodeCategory.InitialQuotePunctuation,
			UnicodeCategory.FinalQuotePunctuation,
			UnicodeCategory.OtherPunctuation);
		var symbols = Unicode(
			UnicodeCategory.MathSymbol,
			UnicodeCategory.CurrencySymbol,
			UnicodeCategory.ModifierSymbol,
			UnicodeCategory.OtherSymbol);
		var separators = Unicode(
			UnicodeCategory.SpaceSeparator,
			UnicodeCategory.LineSeparator,
			UnicodeCategory.ParagraphSeparator);
		var others = Unicode(
			UnicodeCategory.Control,
			UnicodeCategory.Format,
			UnicodeCategory.Surrogate,
			UnicodeCategory.PrivateUse,
			UnicodeCategory.OtherNotAssigned);
		// Case-sensitive ordinal lookup: property names are case-sensitive in ECMAScript.
		var map = new Dictionary<string, UnicodeCategory[]>(StringComparer.Ordinal);
		Add(letters, ["L", "Letter"]);
		Add(Unicode(UnicodeCategory.UppercaseLetter), ["Lu", "Uppercase_Letter"]);
		Add(Unicode(UnicodeCategory.LowercaseLetter), ["Ll", "Lowercase_Letter"]);
		Add(Unicode(UnicodeCategory.TitlecaseLetter), ["Lt", "Titlecase_Letter"]);
		Add(Unicode(UnicodeCategory.ModifierLetter), ["Lm", "Modifier_Letter"]);
		Add(Unicode(UnicodeCategory.OtherLetter), ["Lo", "Other_Letter"]);
		Add(marks, ["M", "Mark", "Combining_Mark"]);
		Add(Unicode(UnicodeCategory.NonSpacingMark), ["Mn", "Nonspacing_Mark"]);
		Add(Unicode(UnicodeCategory.SpacingCombiningMark), ["Mc", "Spacing_Mark"]);
		Add(Unicode(UnicodeCategory.EnclosingMark), ["Me", "Enclosing_Mark"]);
		Add(numbers, ["N", "Number"]);
		Add(Unicode(UnicodeCategory.DecimalDigitNumber), ["Nd", "Decimal_Number", "digit"]);
		Add(Unicode(UnicodeCategory.LetterNumber), ["Nl", "Letter_Number"]);
		Add(Unicode(UnicodeCategory.OtherNumber), ["No", "Other_Number"]);
		Add(punctuation, ["P", "Punctuation", "punct"]);
		Add(symbols, ["S", "Symbol"]);
		Add(separators, ["Z", "Separator"]);
		Add(Unicode(UnicodeCategory.SpaceSeparator), ["Zs", "Space_Separator"]);
		// C also takes in Surrogate and OtherNotAssigned, though neither has a short name of its
		// own in this map.
		Add(others, ["C", "Other"]);
		Add(Unicode(UnicodeCategory.Control), ["Cc", "Control", "cntrl"]);
		Add(Unicode(UnicodeCategory.Format), ["Cf", "Format"]);
		Add(Unicode(UnicodeCategory.PrivateUse), ["Co", "Private_Use"]);
		return map;
		void Add(UnicodeCategory[] categories, string[] names)
		{
			foreach (var name in names)
			{
				map[name] = categories;
			}
		}
	}

	/// <summary>
	/// Returns the params array unchanged; it only gives the category lists above a compact call
	/// syntax.
	/// </summary>
	internal static UnicodeCategory[] Unicode(params UnicodeCategory[] categories) => categories;

	/// <summary>
	/// Supplies the code points for \s and \S, in and out of bracket classes.
	/// </summary>
	public static bool IsCharWhitespace(int cp)
	{
		return cp switch
		{
			' ' or '\t' or '\n' or '\v' or '\f' or '\r' or 0x00A0 or 0x1680 or
			0x2000 or 0x2001 or 0x2002 or 0x2003 or 0x2004 or 0x2005 or 0x2006 or 0x2007 or
			0x2008 or 0x2009 or 0x200A or 0x2028 or 0x2029 or 0x202F or 0x205F or 0x3000 or 0xFEFF => true,
			_ => false
		};
	}

	/// <summary>
	/// ASCII-only word test behind \w, \W, \b and \B.
	/// </summary>
	private static bool IsWord(int cp)
	{
		return cp is >= '0' and <= '9' or >= 'A' and <= 'Z' or >= 'a' and <= 'z' or '_';
	}

	// Matches ECMAScript LineTerminator: LF, CR, U+2028, U+2029.
	private static bool IsCharLineTerminator(int cp)
	{
		return cp is '\n' or '\r' or 0x2028 or 0x2029;
	}

	// Translates one pattern; the .NET pattern accumulates in m_Result.
	private sealed class Translator(string source, bool ignoreCase, bool multiline)
	{
		private readonly bool m_IgnoreCase = ignoreCase;
		// Capture groups in pattern order: the group's name, or null for an unnamed group.
		private readonly List<string?> m_Names = GetGroupNames(source);
		private readonly bool m_Multiline = multiline;
		private readonly StringBuilder m_Result = new();
		private readonly string m_Source = source;
		/// <summary>
		/// The read cursor into m_Source; every handler advances it past exactly what it consumed.
		/// </summary>
		private int m_Index;

		// A backreference to a group that has not captured matches the empty string, as in
		// ECMAScript.
		private static string BackReference(int number)
		{
			// For group 2 this yields "(?(2)\2|)": if group 2 has captured, match it again,
			// otherwise match nothing.
			return $@"(?({number})\{number}|)";
		}

		public string Translate()
		{
			while (m_Index < m_Source.Length)
			{
				var c = m_Source[m_Index];
				switch (c)
				{
					case '\\':
						HandleEscape();
						break;
					case '[':
						var classStart = m_Index;
						var classEnd = FindClassEnd(classStart);
						string translatedClass;
						// On a hit the cached text is used and the cursor jumps to classEnd; on a
						// miss the class is parsed and stored under the slice actually consumed.
						if (ClassCache.TryGetValue((m_Source[classStart..classEnd], m_IgnoreCase, m_Multiline), out translatedClass))
						{
							m_Index = classEnd;
						}
						else
						{
							translatedClass = ParseBracketClass();
							ClassCache.TryAdd((m_Source[classStart..m_Index], m_IgnoreCase, m_Multiline), translatedClass);
						}
						m_Result.Append(translatedClass);
						break;
					case '.':
					{
						// ECMAScript '.' excludes every LineTerminator; .NET '.' excludes only '\n'.
						m_Index++;
						m_Result.Append(BuildClass(set => set.AppendWhere(IsCharLineTerminator).Negate()));
						break;
					}
					// '$' becomes \z, which .NET matches only at the very end of the input, not
					// before a trailing newline as its own '$' does.
					case '$':
						m_Index++;
						m_Result.Append("\\z");
						break;
					case '(':
						ParseGroup();
						break;
					case '{':
						HandleLeftBrace();
						break;
					// Metacharacters whose meaning is the same in both dialects are copied
					// unchanged.
					case ')':
					case '*':
					case '+':
					case '?':
					case '^':
					case '|':
						m_Index++;
						m_Result.Append(c);
						break;
					default:
						// Any other character is read as a code point and emitted in escaped form.
						m_Result.Append(EmitCodePoint(ReadCodePoint()));
						break;
				}
			}
			return m_Result.ToString();
		}

		/// <summary>
		/// Returns the index just past the first unescaped ']', or the source length when there is
		/// none; "[]" ends at index 2. The parser then throws on the unterminated case.
		/// </summary>
		private int FindClassEnd(int open)
		{
			for (var index = open + 1; index < m_Source.Length; index++)
			{
				if (m_Source[index] == '\\')
				{
					index++;
					continue;
				}
				if (m_Source[index] == ']')
				{
					return index + 1;
				}
			}
			return m_Source.Length;
		}

		/// <summary>
		/// Joins a high and low surrogate into one code point only when m_Multiline is set;
		/// otherwise each UTF-16 unit is read on its own.
		/// </summary>
		private int ReadCodePoint()
		{
			if (m_Multiline && char.IsHighSurrogate(m_Source[m_Index]))
			{
				if (m_Index + 1 < m_Source.Length &&
				    char.IsLowSurrogate(m_Source[m_Index + 1]))
				{
					// A valid surrogate pair: one atom, so a following quantifier
					// applies to the whole code point, as in ECMAScript.
					var codePoint = char.ConvertToUtf32(m_Source[m_Index], m_Source[m_Index + 1]);
					m_Index += 2;
					return codePoint;
				}
			}
			return m_Source[m_Index++];
		}

		private string EmitCodePoint(int codePoint)
		{
			return CodepointEscapes.GetOrAdd((codePoint, m_IgnoreCase, m_Multiline), _ => EscapeCodePoint(codePoint));
		}

		// A code point without case variants that fits one UTF-16 unit is escaped as a
		// literal; otherwise it becomes a class of the code point and its case variants.
		private string EscapeCodePoint(int codePoint)
		{
			// Under ignore case the variants come from CaseFolding.Fold; otherwise the code point
			// is its only variant.
			int[] variants = m_IgnoreCase ? CaseFolding.Fold(codePoint, m_Multiline) : [codePoint];
			// A supplementary code point always becomes a class, even when it has no variants.
			if (variants.Length == 1 && codePoint <= char.MaxValue && !char.IsSurrogate((char)codePoint))
			{
				return Regex.Escape(((char)codePoint).ToString());
			}
			var set = SetBuilder.Create(m_Multiline);
			foreach (var variant in variants)
			{
				set.AppendLiteral(variant);
			}
			return set.ToClass();
		}

		/// <summary>
		/// The class is filled first and widened by Expand only under ignore case.
		/// </summary>
		private string BuildClass(Action<SetBuilder> populate)
		{
			var set = SetBuilder.Create(m_Multiline);
			populate(set);
			if (m_IgnoreCase)
			{
				set.Expand();
			}
			return set.ToClass();
		}

		// Lookarounds and non-capturing groups are copied as they are. A named group keeps
		// only its '(': the name is dropped and references to it are emitted by number.
		private void ParseGroup()
		{
			// Dropping a name keeps group numbering in opening order, because .NET numbers named
			// groups after all unnamed ones; this matches the numbering that m_Names records.
			m_Result.Append('(');
			m_Index++;
			if (m_Index >= m_Source.Length || m_Source[m_Index] != '?')
			{
				return;
			}
			var rest = m_Source.AsSpan(m_Index + 1);
			if (rest.StartsWith("<=") || rest.StartsWith("<!"))
			{
				// Copies "?<=" or "?<!" and leaves the lookbehind body to the main loop.
				m_Result.Append(m_Source, m_Index, 3);
				m_Index += 3;
				return;
			}
			if (rest.Length > 0 && rest[0] is '!' or ':' or '=')
			{
				m_Result.Append(m_Source, m_Index, 2);
				m_Index += 2;
				return;
			}
			if (rest.Length > 0 && rest[0] == '<')
			{
				// The search starts at the '?', so the name is everything between "(?<" and the
				// next '>'.
				var closer = m_Source.IndexOf('>', m_Index);
				if (closer > 0)
				{
					m_Index = closer + 1;
					return;
				}
			}
			// A '?' followed by anything else, including an unclosed name, rejects the whole
			// pattern.
			throw new ArgumentException("Invalid group");
		}

		// A well-formed {m}, {m,} or {m,n} is a quantifier; any other '{' is a literal.
		private void HandleLeftBrace()
		{
			// Example: "{2,5}" and "{3}" are copied as quantifiers, while "{a}" and "{,5}" make
			// the '{' a literal.
			var quantifier = Regex.Match(m_Source.Substring(m_Index), @"^\{[0-9]+(,[0-9]*)?\}");
			if (quantifier.Success)
			{
				m_Result.Append(quantifier.Value);
				m_Index += quantifier.Length;
				return;
			}
			m_Index++;
			m_Result.Append(@"\{");
		}

		// Lists the capture groups in the order they open, so that a group's number is its
		// position in the list plus one.
		private static List<string?> GetGroupNames(string pattern)
		{
			// For "(a)(?:b)(?<x>c)" the list is [null, "x"], so \2 and \k<x> both refer to the
			// third pair of parentheses.
			var result = new List<string?>();
			var inClass = false;
			for (var index = 0; index < pattern.Length; index++)
			{
				switch (pattern[index])
				{
					// Skips the escaped character, so "\(" and "\[" neither open a group nor
					// change the class state.
					case '\\':
						index++;
						break;
					case '[':
						inClass = true;
						break;
					case ']':
						inClass = false;
						break;
					case '(' when !inClass:
					{
						if (index + 1 >= pattern.Length || pattern[index + 1] != '?')
						{
							result.Add(null);
							break;
						}
						// "(?<" counts as a named group only when it is not followed by '=' or
						// '!', which would make it a lookbehind.
						var named = index + 2 < pattern.Length && pattern[index + 2] == '<' &&
						            index + 3 < pattern.Length && pattern[index + 3] is not ('!' or '=');
						if (named && pattern.IndexOf('>', index) is var closer && closer > 0)
						{
							result.Add(pattern[(index + 3)..closer]);
						}
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// A trailing lone backslash is emitted as an escaped literal backslash.
		/// </summary>
		private void HandleEscape()
		{
			m_Index++;
			if (m_Index >= m_Source.Length)
			{
				m_Result.Append(@"\\");
				return;
			}
			var escaped = m_Source[m_Index];
			switch (escaped)
			{
				case >= '1' and <= '9':
				{
					// Takes the whole run of digits: with 12 groups, "\12" refers to group 12, not
					// to group 1 followed by '2'.
					var reference = Regex.Match(m_Source.Substring(m_Index), @"^[0-9]+").Value;
					var value = int.Parse(reference, CultureInfo.InvariantCulture);
					if (value <= m_Names.Count)
					{
						m_Index += reference.Length;
						// The inline i flag is needed because the compiled regex has no IgnoreCase
						// option.
						m_Result.Append(m_IgnoreCase ? $"(?i:{BackReference(value)})" : BackReference(value));
						return;
					}
					// Not a backreference: a legacy octal escape up to \377, else the digit itself.
					var octal = Regex.Match(reference, "^[0-7]{1,3}").Value;
					// With no groups, "\41" gives octal 41 = 33, the character '!'. "\400" is 256,
					// so it is trimmed to "40" = 32 and the final '0' stays in the source. "\8"
					// has no octal digits and is emitted as the digit '8'.
					while (octal.Length > 0 && Convert.ToInt32(octal, 8) > 255)
					{
						octal = octal[..^1];
					}
					m_Index += Math.Max(octal.Length, 1);
					m_Result.Append(EmitCodePoint(octal.Length > 0 ? Convert.ToInt32(octal, 8) : reference[0]));
					return;
				}
				// \k<name> naming a declared group is a backreference; otherwise it is read
				// as the letter 'k' followed by literal text.
				case 'k':
				{
					// If the name is not declared, the switch falls through and
					// ReadEscapedCodePoint returns the letter 'k' on its own.
					if (m_Index + 1 < m_Source.Length && m_Source[m_Index + 1] == '<')
					{
						var closer = m_Source.IndexOf('>', m_Index);
						if (closer > 0)
						{
							var group = m_Names.IndexOf(m_Source[(m_Index + 2)..closer]);
							if (group >= 0)
							{
								m_Index = closer + 1;
								m_Result.Append(m_IgnoreCase ? $"(?i:{BackReference(group + 1)})" : BackReference(group + 1));
								return;
							}
						}
					}
					break;
				}
				case 'B' or 'b':
				{
					m_Index++;
					// Both forms test the characters on either side of the position against the
					// ASCII word class; \b requires them to differ and \B requires them to agree.
					var boundary = BuildClass(set => set.AppendWhere(IsWord));
					m_Result.Append(escaped == 'b'
						? $@"(?:(?<={boundary})(?!{boundary})|(?<!{boundary})(?={boundary}))"
						: $@"(?:(?<={boundary})(?={boundary})|(?<!{boundary})(?!{boundary}))");
					return;
				}
			}
			var start = m_Index;
			var action = GetActionFor();
			if (action != null)
			{
				// A class escape such as \d or \p{Lu} is cached under its own source text, just as
				// bracket classes are.
				m_Result.Append(ClassCache.GetOrAdd((m_Source[start..m_Index], m_IgnoreCase, m_Multiline), _ => BuildClass(action)));
				return;
			}
			m_Result.Append(EmitCodePoint(ReadEscapedCodePoint()));
		}

		private Action<SetBuilder>? GetActionFor()
		{
			var escape = m_Source[m_Index];
			// An uppercase escape letter negates the same predicate that its lowercase form uses.
			Func<int, bool>? charClass = escape switch
			{
				'D' or 'd' => cp => cp is >= '0' and <= '9',
				'W' or 'w' => IsWord,
				'S' or 's' => IsCharWhitespace,
				_ => null
			};
			if (charClass != null)
			{
				m_Index++;
				return char.IsUpper(escape)
					? set => set.AppendWhere(cp => !charClass(cp))
					: set => set.AppendWhere(charClass);
			}
			// \p and \P are read as property escapes only when m_Multiline is set and a '{'
			// follows; otherwise null is returned and the escape is read as the plain letter.
			if (!m_Multiline || escape is not ('P' or 'p') || m_Index + 1 >= m_Source.Length || m_Source[m_Index + 1] != '{')
			{
				return null;
			}
			var closer = m_Source.IndexOf('}', m_Index);
			var name = m_Source[(m_Index + 2)..closer];
			m_Index = closer + 1;
			// Both prefix forms are removed, so \p{gc=Lu} and \p{General_Category=Lu} both look up
			// "Lu".
			if (!UnicodeCategories.TryGetValue(name.Replace("General_Category=", "").Replace("gc=", ""), out var categories))
			{
				throw new ArgumentException($@"Unsupported property escape \{escape}{{{name}}}");
			}
			return escape == 'P'
				? set => set.AppendWhere(cp => !IsInCategories(cp, categories))
				: set => set.AppendWhere(cp => IsInCategories(cp, categories));
		}

		private static bool IsInCategories(int cp, UnicodeCategory[] categories)
		{
			// Surrogate values are mapped to Surrogate directly, because a Rune cannot be built
			// from a lone surrogate code point.
			return Array.IndexOf(categories,
				cp is >= 0xD800 and <= 0xDFFF ? UnicodeCategory.Surrogate : Rune.GetUnicodeCategory(new Rune(cp))) >= 0;
		}

		private int ReadEscapedCodePoint()
		{
			switch (m_Source[m_Index++])
			{
				case 'n':
					return '\n';
				case 'r':
					return '\r';
				case 't':
					return '\t';
				case 'v':
					return 0x0B;
				case 'f':
					return '\f';
				case '0':
					// A '\0' followed by a digit breaks out of the switch and is emitted as the
					// digit '0'.
					if (m_Index >= m_Source.Length || !char.IsAsciiDigit(m_Source[m_Index]))
					{
						return 0;
					}
					break;
				case 'c':
					if (m_Index < m_Source.Length && char.IsAsciiLetter(m_Source[m_Index]))
					{
						// For example \cJ gives 74 % 32 = 10, and \cj gives 106 % 32 = 10 as well,
						// so both cases of a letter give the same control character.
						return m_Source[m_Index++] % 32;
					}
					break;
				case 'x':
					// If fewer than two hex digits follow, as in "\xZZ", the switch breaks and the
					// letter 'x' is emitted.
					if (ReadHex(2) is { } byteResult)
					{
						return byteResult;
					}
					break;
				case 'u':
					if (m_Multiline && m_Index < m_Source.Length && m_Source[m_Index] == '{')
					{
						var closer = m_Source.IndexOf('}', m_Index);
						var value = int.Parse(m_Source.AsSpan(m_Index + 1, closer - (m_Index + 1)), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
						m_Index = closer + 1;
						return value;
					}
					if (ReadHex(4) is { } result)
					{
						return result;
					}
					break;
			}
			// Any other escape stands for the escaped character itself.
			m_Index--;
			return ReadCodePoint();
		}

		private int? ReadHex(int count)
		{
			// Fails without moving the cursor when fewer than count characters remain or they are
			// not all hex digits.
			if (m_Index + count > m_Source.Length ||
				!int.TryParse(m_Source.AsSpan(m_Index, count), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var value))
			{
				return null;
			}
			m_Index += count;
			return value;
		}

		/// <summary>
		/// Ignore-case expansion runs before negation, and only after the closing ']' has been
		/// confirmed.
		/// </summary>
		private string ParseBracketClass()
		{
			m_Index++;
			var negated = m_Index < m_Source.Length && m_Source[m_Index] == '^';
			if (negated)
			{
				m_Index++;
			}
			var builder = SetBuilder.Create(m_Multiline);
			while (m_Index < m_Source.Length && m_Source[m_Index] != ']')
			{
				var (start, action) = ReadClassMember();
				if (action != null)
				{
					action(builder);
					continue;
				}
				// '-' starts a range only when it is not the last member: "[a-]" holds 'a' and
				// '-'.
				if (m_Index + 1 < m_Source.Length && m_Source[m_Index] == '-' && m_Source[m_Index + 1] != ']')
				{
					m_Index++;
					var (end, endAction) = ReadClassMember();
					if (endAction != null)
					{
						// A range that ends in a class escape, as in "[a-\d]", is read as 'a', '-'
						// and the digits.
						builder.AppendLiteral(start).AppendLiteral('-');
						endAction(builder);
					}
					else
					{
						// A class escape on the left, as in "[\d-z]", has already continued the
						// loop, so its '-' is read as a literal on the next pass.
						builder.AppendRange(start, end);
					}
					continue;
				}
				builder.AppendLiteral(start);
			}
			if (m_Index >= m_Source.Length)
			{
				throw new ArgumentException("Unterminated character class");
			}
			m_Index++;
			if (m_IgnoreCase)
			{
				builder.Expand();
			}
			if (negated)
			{
				builder.Negate();
			}
			return builder.ToClass();
		}

		/// <summary>
		/// Returns either a single code point with a null action, or an action with a placeholder
		/// value of 0 that callers ignore.
		/// </summary>
		private (int value, Action<SetBuilder>? action) ReadClassMember()
		{
			if (m_Source[m_Index] != '\\')
			{
				return (ReadCodePoint(), null);
			}
			m_Index++;
			// Inside a class \b means backspace (8), not a word boundary.
			if (m_Source[m_Index] == 'b')
			{
				m_Index++;
				return (8, null);
			}
			// \- is a literal hyphen (45) and is never treated as a range operator.
			if (m_Source[m_Index] == '-')
			{
				m_Index++;
				return (45, null);
			}
			if (GetActionFor() is { } action)
			{
				return (0, action);
			}
			return (ReadEscapedCodePoint(), null);
		}
	}
}
