namespace Lornetec.Office.PowerPoint;

/// <summary>
/// Provides access to PowerPoint operations such as the option to compare two
/// PowerPoint presentations.
/// </summary>
public class PowerPointApi : OfficeInteropApiBase
{
	private const InteropOperationMode s_operationMode = InteropOperationMode.Sequential;

	public PowerPointApi() : base(s_operationMode)
	{
	}

	/// <summary>
	/// Starts the PowerPoint comparison between the two given files.
	/// </summary>
	/// <param name="olderFilePath"></param>
	/// <param name="newerFilePath"></param>
	public void LaunchComparison(string olderFilePath, string newerFilePath)
	{
		// Each comparison runs with its own application instance, which is disposed when the
		// callback returns.
		SynchronizeAndCleanup(() =>
		{
			using PowerPointApplication application = PowerPointApplication.Create(false);

			application.LaunchComparison(olderFilePath, newerFilePath);

			return true;
		});
	}

	/// <summary>
	/// Used by the base class to get a converter; it never reuses an instance the user already has
	/// open.
	/// </summary>
	internal override Docx.Common.IOfficeInteropConverter CreateOfficeInstance()
	{
		return PowerPointApplication.Create(false);
	}
}
