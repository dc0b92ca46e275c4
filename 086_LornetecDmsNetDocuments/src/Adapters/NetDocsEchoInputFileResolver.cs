/*
 * Decides whether a local file path lies inside the NetDocuments echo folder and, for paths that
 * do, asks the NetDocs service to turn them into an input file. CanHandle is a filter that logs
 * its reason and returns false instead of throwing. Resolve throws InputFileException for a
 * missing file, and returns null with a warning when the service finds no document.
 */
using log4net;
using System;
using System.IO;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Text;
using Lornetec.Utilities.NetStandard.Extensions;
using Newtonsoft.Json.Linq;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.NetDocuments.Adapters
{
	public class NetDocsEchoInputFileResolver : IInputResourceIdentifierResolver
	{
		private static readonly ILog LOG = LogManager.GetLogger(typeof(NetDocsEchoInputFileResolver));
		private NetDocsService m_NetDocsService;

		public NetDocsEchoInputFileResolver(NetDocsService netDocsService)
		{
			m_NetDocsService = netDocsService;
		}

		public FileSource Source => FileSource.NetDocuments;

		public bool CanHandle(string resourceIdentifier)
		{
			try
			{
				if (!NetDocsService.IsNetDocInstalled())
				{
					LOG.Debug($"not handling {LinkRedaction.ForLog(resourceIdentifier)}: netdocs is not installed");
					return false;
				}

				// Relative and missing paths are rejected before any prefix work, so GetFullPath
				// below only sees rooted paths.
				if (!Path.IsPathRooted(resourceIdentifier) || !File.Exists(resourceIdentifier))
				{
					LOG.Debug($"not handling {LinkRedaction.ForLog(resourceIdentifier)}: not an absolute local path");
					return false;
				}

				var echoPrefix = NetDocumentsHelper.NetDocsEchoPrefix;
				if (echoPrefix == null)
				{
					LOG.Debug($"not handling {LinkRedaction.ForLog(resourceIdentifier)}: could not resolve echo prefix");
					return false;
				}

				// Environment variables in the prefix are expanded, and both sides are made
				// absolute and stripped of trailing separators, so both strings are in the same
				// form before comparing.
				var normalizedPrefix = Path.GetFullPath(Environment.ExpandEnvironmentVariables(echoPrefix))
					.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				var normalizedResource = Path.GetFullPath(resourceIdentifier)
					.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				// A separator is appended so that a sibling folder sharing the name does not
				// match. With prefix C:\Echo, C:\Echo\a.docx passes but C:\EchoOld\a.docx fails;
				// case is ignored.
				var prefixWithSeparator = normalizedPrefix + Path.DirectorySeparatorChar;
				if (!normalizedResource.StartsWith(prefixWithSeparator, StringComparison.OrdinalIgnoreCase)
					&& !normalizedResource.Equals(normalizedPrefix, StringComparison.OrdinalIgnoreCase))
				{
					LOG.Debug($"not handling {LinkRedaction.ForLog(resourceIdentifier)}: does not start with {prefixWithSeparator}");
					return false;
				}
			}
			catch (Exception e)
			{
				// Any exception, such as one from a malformed path, is logged and treated as
				// cannot handle.
				LOG.Error(e);
				return false;
			}
			return true;
		}

		public IInputFile Resolve(string resourceIdentifier)
		{
			if (!UriExtension.IsLocalAbsolutePath(resourceIdentifier) || !File.Exists(resourceIdentifier))
			{
				throw new InputFileException($"cannot resolve non-existent file {LinkRedaction.ForLog(resourceIdentifier)}");
			}

			var result = m_NetDocsService.GetDocumentFromLocalPath(resourceIdentifier);
			if (result == null)
			{
				LOG.Warn($"failed to resolve file {LinkRedaction.ForLog(resourceIdentifier)}");
			}
			return result;
		}
	}
}
