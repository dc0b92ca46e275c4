namespace Lornetec.Platform
{
	/// <summary>Optional platform probes.</summary>
	public interface ISystemInfoExtras
	{
		/// <summary>True when the host is a virtual machine.</summary>
		bool IsVirtualMachine { get; }
	}
}
