/*
 * Immutable four-side insets; Default uses 7.2 sideways, 3.6 vertically.
 */
namespace Lornetec.Docx.Layout.Model;

public readonly record struct BoxInsets(double Left, double Top, double Right, double Bottom)
{
	public static BoxInsets Default { get; } = new BoxInsets(7.2, 3.6, 7.2, 3.6);
}
