/*
 * Asks the Office launcher to open a comparison of the original and revised files, then answers at
 * once.
 */
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.PDFCompare {

public class LaunchOfficeCompareRequestHandler
{
	static readonly log4net.ILog s_logger = log4net.LogManager.GetLogger( typeof( LaunchOfficeCompareRequestHandler ) );
	readonly OfficeLauncher _officeLauncher;
	public LaunchOfficeCompareRequestHandler( OfficeLauncher officeLauncher )
	{
		_officeLauncher = officeLauncher;
	}

	public Lornetec.CompareRunner.Messages.LaunchOfficeCompareResponse Handle( Lornetec.CompareRunner.Messages.LaunchOfficeCompareRequest req )
	{
		_officeLauncher.LaunchOfficeCompare( req.OriginalFilePath, req.RevisedFilePath );
		// For an xlsx original, the reply is held back one second after launch, and the calling
		// thread blocks for that time.
		if ( req.OriginalFilePath.IsXlsx() )
		{
			System.Threading.Tasks.Task.Delay( 1000 ).Wait();
		}

		return new Lornetec.CompareRunner.Messages.LaunchOfficeCompareResponse( req );
	}
}
}
