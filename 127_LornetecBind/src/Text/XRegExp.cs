namespace Lornetec.Bind.Text;

/// <summary>
/// The bridged regex translator: ECMAScript patterns turned into the .NET dialect, and the
/// ECMAScript whitespace test the translation uses.
/// </summary>
internal static class XRegExp
{
	/// <summary>
	/// Translates <paramref name="jsPattern"/>; <paramref name="unicode"/> reads the pattern by
	/// code point, with \p{..} and \u{..} escapes.
	/// </summary>
	public static string JavaScriptToDotNet(string jsPattern, bool ignoreCase, bool unicode) =>
		DotNetRegexTranslator.TranslateMemoized(jsPattern, ignoreCase, unicode);

	/// <summary>The ECMAScript \s set: WhiteSpace and LineTerminator characters.</summary>
	public static bool IsWhitespace(char c) => DotNetRegexTranslator.IsCharWhitespace(c);
}
