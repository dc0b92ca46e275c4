/*
 * Chooses the folder an export dialog opens in, following the desktop setting for the initial
 * directory. The older and newer policies use the folder of the left or right input when that
 * input is a local file. The previous location policy returns the stored location as it is. Every
 * other case, including any exception, falls back to the user's Documents folder.
 */
using System;
using System.IO;
using Lornetec.CompareTool.Configuration;
using Lornetec.Dms;
using Lornetec.Dms.Local;
using log4net;

namespace Lornetec.CompareTool.ComparisonDisplay;

public class InitialNavigationPathResolver : IInitialNavigationPathResolver
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(InitialNavigationPathResolver));
    
    private readonly IDesktopSettingsProvider desktopSettingsProvider;
    private readonly IPreviousWindowsLocationProvider previousLocationProvider;

    public InitialNavigationPathResolver(IDesktopSettingsProvider desktopSettingsProvider, IPreviousWindowsLocationProvider previousLocationProvider)
    {
        this.desktopSettingsProvider = desktopSettingsProvider;
        this.previousLocationProvider = previousLocationProvider;
    }

    public string ResolveInitialDirectory(PreprocessedComparisonContext preprocessedComparisonContext)
    {
        try
        {
            switch (desktopSettingsProvider.ExportInitialDirectoryPolicy)
            {
                case ExportInitialDirectoryPolicy.Older:
                    if (preprocessedComparisonContext.LeftInput is LocalInputFile leftInputFile)
                    {
                        // For a left input at C:\Docs\old.docx this returns C:\Docs.
                        return Path.GetDirectoryName(leftInputFile.ResourcePath);
                    }
                    
                    // A left input that is not a local file leaves the switch and falls through to
                    // the default location.
                    break;
                
                case ExportInitialDirectoryPolicy.Newer:
                    if (preprocessedComparisonContext.RightInput is LocalInputFile rightInputFile)
                    {
                        return Path.GetDirectoryName(rightInputFile.ResourcePath);
                    }
                    
                    break;
                
                case ExportInitialDirectoryPolicy.PreviousLocation:
                    return this.previousLocationProvider.PreviousLocation;
            }
            
            return ResolveDefaultLocation();
        }
        catch (Exception e)
        {
            // Errors are logged here and never reach the caller.
            Log.Error("Something went wrong while trying to resolve initial directory", e);
            return ResolveDefaultLocation();
        }
    }

    private static string ResolveDefaultLocation()
    {
        return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    }
}
