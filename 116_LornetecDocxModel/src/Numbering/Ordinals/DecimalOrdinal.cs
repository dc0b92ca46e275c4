/*
 * Formats a counter as plain decimal digits in invariant culture, for example 12 as "12".
 */
using System.Globalization;

namespace Lornetec.Docx.Model.Numbering.Ordinals
{
	public class DecimalOrdinal : Ordinal
	{
		public DecimalOrdinal() : base(OrdinalFormat.Decimal)
		{
		}

		public override string? At(int index)
			=> index.ToString(CultureInfo.InvariantCulture);
	}
}
