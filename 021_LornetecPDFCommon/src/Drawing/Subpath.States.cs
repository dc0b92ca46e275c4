using System;

namespace Lornetec.PDF.Common.Drawing
{
	public partial class Subpath
	{
		/// <summary>
		/// Cache of the line checks. Each check has a True and a False bit; neither bit set means the
		/// check has not run yet.
		/// </summary>
		[Flags]
		private enum VerticalHorizontalLineState : byte
		{
			None = 0,
			IsHorizontalLineTrue = 1 << 0,
			IsHorizontalLineFalse = 1 << 1,
			IsVerticalLineTrue = 1 << 2,
			IsVerticalLineFalse = 1 << 3,
			IsStraightLineTrue = 1 << 4,
			IsStraightLineFalse = 1 << 5,
		}

		/// <summary>
		/// Cache of the rectangle checks, in the same True/False bit scheme as
		/// <see cref="VerticalHorizontalLineState"/>.
		/// </summary>
		[Flags]
		private enum RectangleState : byte
		{
			None = 0,
			IsAxisAlignedRectangleTrue = 1 << 0,
			IsAxisAlignedRectangleFalse = 1 << 1,
			IsArbitraryRectangleTrue = 1 << 2,
			IsArbitraryRectangleFalse = 1 << 3,
		}
	}
}
