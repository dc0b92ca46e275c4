using System.Runtime.InteropServices;
using System.Text;

namespace Lornetec.Dms.SharePoint.Resolution;

/// <summary>
/// Native access to kernel32!QueryDosDeviceW, used to resolve a DOS device
/// name to its target path for the WebDAV probe.
/// </summary>
internal static class NativeDevice
{
	/// <summary>
	/// SetLastError lets Marshal.GetLastWin32Error report why the call failed, which is how a zero
	/// return is read.
	/// </summary>
	[DllImport("kernel32.dll", EntryPoint = "QueryDosDevice", CharSet = CharSet.Unicode, SetLastError = true)]
	public static extern uint QueryDosDevice(string lpDeviceName, StringBuilder lpTargetPath, uint ucchMax);
}
