using System;
using System.Linq;

using Lornetec.Utilities.NetStandard.Files;

using log4net;

namespace Lornetec.CompareRunner;

public static class TmpDirCleaner
{
	private static readonly ILog Log = LogManager.GetLogger(typeof(TmpDirCleaner));

	public static void Run()
	{
		// Each failure is logged and skipped, so one locked file does not stop the rest.
		foreach (var tmpFile in TempFileFactory.Default.EnumerateAllExistingTempFiles())
		{
			try
			{
				tmpFile.Delete();
			}
			catch (Exception e)
			{
				Log.Warn($"Unable to delete file [{tmpFile.FilePath}]", e);
			}
		}

		// We need to delete files before we delete directories, so do the
		// deletion in two passes. Directories are visited longest path first,
		// so that empty children go before their parents.
		foreach (var tmpDirectory in TempFileFactory.Default.EnumerateAllExistingTempDirectories().OrderBy(p => -((string)p).Length))
		{
			try
			{
				// Only empty directories are removed; a directory still holding an undeletable
				// file stays.
				if (tmpDirectory.IsEmpty) System.IO.Directory.Delete((string)tmpDirectory);
			}
			catch (Exception e)
			{
				Log.Warn($"Unable to delete directory [{tmpDirectory}]", e);
			}
		}
	}
}
