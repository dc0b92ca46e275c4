using System.Runtime.InteropServices;

namespace Lornetec.CompareTool.CompareSelector.DragAndDrop;

internal static class NativeMethods
{
	/// <summary>
	/// A point in screen coordinates (physical pixels).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct POINT
	{
		public int X;
		public int Y;
	}

	/// <summary>
	/// The cursor position in screen coordinates; false when it cannot be read.
	/// </summary>
	[DllImport("user32.dll")]
	[return: MarshalAs(UnmanagedType.Bool)]
	internal static extern bool GetCursorPos(out POINT point);
}
