/*
 * Formats a counter zero-padded to at least two digits: 7 gives "07", while 123 stays "123".
 */
using System.Globalization;

namespace Lornetec.Docx.Model.Numbering.Ordinals
{
	public class DecimalZero : Ordinal
	{
		public DecimalZero() : base(OrdinalFormat.DecimalZero)
		{
		}

		public override string? At(int index)
			=> index.ToString("D2", CultureInfo.InvariantCulture);
	}
}
