/*
 * Fallback for formats that have no renderer: each call to At logs a warning and returns a
 * placeholder, so index 3 gives UnknownNumbering[3].
 */
using System.Globalization;
using log4net;

namespace Lornetec.Docx.Format.Numbering.Ordinals
{
	public class UnsupportedOrdinal : Ordinal
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof (UnsupportedOrdinal));

		public UnsupportedOrdinal(OrdinalFormat format)
			: base(format)
		{
		}

		public override string At(int index)
		{
			Logger.Warn($"Unsupported ordinal format {Format}");
			return "UnknownNumbering[" + index.ToString(CultureInfo.InvariantCulture)+ "]";
		}
	}
}
