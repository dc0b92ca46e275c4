/*
 * Issues ids either from a per-instance counter, so each new session repeats the same sequence, or
 * as fresh GUID strings.
 */
namespace Lornetec.ComparisonData.Converters.Docx
{
    using System;
    using System.Globalization;
	public sealed class StableIdentifierSession
	{
		private int counter;
		private readonly bool stable;

		public StableIdentifierSession(bool stable)
		{
			this.stable = stable;
		}

		public static StableIdentifierSession Stable()
		{
			return new StableIdentifierSession(stable: true);
		}

		public static StableIdentifierSession Random()
		{
			return new StableIdentifierSession(stable: false);
		}

		public string Next()
		{
			if (!this.stable)
			{
				return Guid.NewGuid().ToString();
			}

			// Pre-increment makes the first id "1", not "0".
			this.counter++;
			return this.counter.ToString(CultureInfo.InvariantCulture);
		}
	}
}
