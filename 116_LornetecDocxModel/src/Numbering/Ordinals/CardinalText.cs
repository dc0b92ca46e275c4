/*
 * Spells a counter value out in English words below 1000, for example 21 as "Twenty-one" and 305
 * as "Three hundred five".
 */
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.Numbering.Ordinals
{
	public class CardinalText : Ordinal
	{
		/// <summary>
		/// Words for 0 to 19; also indexed by the hundreds digit in At.
		/// </summary>
		internal static readonly string[] Ordinals = new string[] {
			"Zero",
			"One",
			"Two",
			"Three",
			"Four",
			"Five",
			"Six",
			"Seven",
			"Eight",
			"Nine",
			"Ten",
			"Eleven",
			"Twelve",
			"Thirteen",
			"Fourteen",
			"Fifteen",
			"Sixteen",
			"Seventeen",
			"Eighteen",
			"Nineteen"
		};
		/// <summary>
		/// Indexed by the tens digit. Entries 0 and 1 are empty because values below 20 come
		/// straight from Ordinals.
		/// </summary>
		static readonly string[] Tens = new string[] {
			"",
			"",
			"Twenty",
			"Thirty",
			"Forty",
			"Fifty",
			"Sixty",
			"Seventy",
			"Eighty",
			"Ninety"
		};

		public CardinalText() : base(OrdinalFormat.CardinalText) { }

		public override string? At(int index)
		{
			Assert.That(index < 1000, "cardinal text ordinal only goes to 1000");
			int n = index % 100;
			string h = Hundred(n)!;

			if (index < 100)
				return h;

			int t = index / 100;
			string th = Ordinals[t] + " hundred";

			// For an exact hundred such as 400, h would be "Zero", so only "Four hundred" is
			// returned.
			if (n != 0)
				return th + " " + h.ToLowerInvariantQuiet();

			return th;
		}

		static string? Hundred(int n)
		{
			Assert.That(n < 100, "index < 100");
			if (n < 20)
				return Ordinals[n];

			var x = Tens[n / 10];
			int y = n % 10;

			if (y != 0)
				return x + "-" + Ordinals[y].ToLowerInvariantQuiet();

			return x;
		}
	}
}
