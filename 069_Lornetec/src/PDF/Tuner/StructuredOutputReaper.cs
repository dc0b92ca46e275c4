using System.Diagnostics;
using System.Runtime.InteropServices;
using log4net;

namespace Lornetec.PDF.Tuner;

/// <summary>
/// Convert.ToWord runs PDFNet's StructuredOutput module as a child process, which does not stop
/// when the caller gives up. While a conversion is open, cancelling its token kills this process's
/// StructuredOutput children.
/// </summary>
public sealed class StructuredOutputReaper
{
	private static readonly ILog Log = LogManager.GetLogger(typeof(StructuredOutputReaper));

	private const string ModuleName = "StructuredOutput";

	public static StructuredOutputReaper ForCurrentProcess { get; } = new((uint)Environment.ProcessId);

	private readonly uint m_parentPid;

	private StructuredOutputReaper(uint parentPid)
	{
		m_parentPid = parentPid;
	}

	/// <summary>
	/// Dispose when the conversion ends; a cancellation after that kills nothing.
	/// </summary>
	public IDisposable BeginConversion(CancellationToken cancellationToken) =>
		cancellationToken.Register(KillChildren);

	private void KillChildren()
	{
		foreach (IChildProcessTarget child in FindChildren())
		{
			using (child)
			{
				try
				{
					child.Kill();
					Log.Info($"Killed {ModuleName} process {child.Pid} after cancellation");
				}
				catch (Exception e)
				{
					// The child may have exited on its own meanwhile.
					Log.Warn($"Could not kill {ModuleName} process {child.Pid}", e);
				}
			}
		}
	}

	private IEnumerable<IChildProcessTarget> FindChildren()
	{
		foreach (Process process in Process.GetProcesses())
		{
			if (process.ProcessName.StartsWith(ModuleName, StringComparison.OrdinalIgnoreCase)
			    && ParentPid(process) == m_parentPid)
			{
				yield return new ProcessTarget(process);
			}
			else
			{
				process.Dispose();
			}
		}
	}

	/// <summary>
	/// The parent's id, or null when it cannot be read (the process exited, or no access).
	/// </summary>
	private static uint? ParentPid(Process process)
	{
		try
		{
			if (OperatingSystem.IsWindows())
			{
				var info = new ProcessBasicInformation();
				return NtQueryInformationProcess(process.Handle, 0, ref info, Marshal.SizeOf(info), out _) == 0
					? (uint)info.InheritedFromUniqueProcessId
					: null;
			}

			// /proc/<pid>/stat: "pid (name) state ppid ..."; the name may hold spaces or brackets.
			string stat = File.ReadAllText($"/proc/{process.Id}/stat");
			string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
			return uint.Parse(fields[1]);
		}
		catch (Exception)
		{
			return null;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	private struct ProcessBasicInformation
	{
		public IntPtr ExitStatus;
		public IntPtr PebBaseAddress;
		public IntPtr AffinityMask;
		public IntPtr BasePriority;
		public IntPtr UniqueProcessId;
		public IntPtr InheritedFromUniqueProcessId;
	}

	[DllImport("ntdll.dll")]
	private static extern int NtQueryInformationProcess(
		IntPtr processHandle, int processInformationClass, ref ProcessBasicInformation processInformation,
		int processInformationLength, out int returnLength);

	private sealed class ProcessTarget : IChildProcessTarget
	{
		private readonly Process m_process;

		public ProcessTarget(Process process)
		{
			m_process = process;
		}

		public uint Pid => (uint)m_process.Id;

		public void Kill() => m_process.Kill(entireProcessTree: true);

		public void Dispose() => m_process.Dispose();
	}
}
