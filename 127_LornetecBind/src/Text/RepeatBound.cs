namespace Lornetec.Bind.Text;

/// <summary>
/// One bound of a template token's repetition argument (the "3" and "5" of <c>{digits:3-5}</c>),
/// read and printed as a JavaScript number.
/// </summary>
internal static class RepeatBound
{
	public static double Parse(string text) => v8.ToNumber(text);

	public static string Format(double bound) => v8.Format(bound);
}
