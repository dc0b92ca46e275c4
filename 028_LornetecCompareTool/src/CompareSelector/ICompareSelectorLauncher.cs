using Lornetec.CompareTool.BackgroundWorker;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.CompareTool.CompareSelector
{
	/// <summary>
	/// Opens or reuses the single CompareSelector window.
	/// </summary>
	public interface ICompareSelectorLauncher
	{
		/// <summary>
		/// Launch the CompareSelector window
		/// </summary>
		/// <param name="launcherParams">If provided, launch the CompareSelector and silently compare provided files</param>
		/// <returns> UUID of new CompareSelector</returns>
		CompareSelectorSessionId Launch(IComparisonLauncherParams launcherParams = null);
	}
}
