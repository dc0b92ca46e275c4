using System.Threading.Tasks;

namespace Lornetec.CompareTool.Shell;

/// <summary>
/// Application-level exit: the exit may be vetoed by any shell; on an accepted close it performs process teardown.
/// </summary>
public interface IApplicationExit
{
	/// <returns>true when the application is now exiting. false when vetoed, and the operation should be aborted.</returns>
	Task<bool> ExitAsync();
}
