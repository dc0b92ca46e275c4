/*
 * Immutable descriptor for one NetDocuments document version, either remote or backed by a local
 * echo copy. The private constructor derives the display name and resource path once, from the id,
 * the versions and an optional local path. Every factory and With method builds a new instance
 * through that constructor instead of changing one. Equality uses only the file name, document id,
 * version number and local path, so descriptors that differ only in version label, metadata text
 * or DMS link compare equal.
 */
using log4net;
using NetDocuments.Client.COM.Interfaces;
using NetDocuments.Client.COM.Models;
using System;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetDocuments.NdItems;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.NetDocuments.Adapters
{
	public class NetDocsFileDescriptor : IDmsInputFile, IInputFile, IEquatable<IInputFile>, IInputFileMetadata
	{
		private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(NetDocsFileDescriptor));

		private readonly string m_dmsLink;
		private readonly string m_DocumentId;
		private readonly int? m_VersionNumber;
		private readonly string m_VersionReal;
		private readonly FilePath m_LocalFilePath;

		private readonly string m_ModifiedDateText;
		private readonly string m_ModifiedByText;
		private readonly string m_DescriptionText;

		private readonly string m_ResourcePath;
		private readonly FileName m_DisplayFileName;
		private readonly FileName m_OriginalFileName;

		private NetDocsFileDescriptor(FileName fileName, string documentId, int? versionNumber, string versionReal = null, FilePath localFilePath = null,
			string modifiedDateText = null, string modifiedByText = null, string descriptionText = null, string dmsLink = null)
		{
			m_VersionReal = versionReal;
			m_OriginalFileName = fileName.ToWindowsFriendlyFilename();
			m_DocumentId = documentId;
			m_VersionNumber = versionNumber;
			m_LocalFilePath = localFilePath;
			m_ModifiedDateText = modifiedDateText;
			m_ModifiedByText = modifiedByText;
			m_DescriptionText = descriptionText;
			m_dmsLink = dmsLink;

			// The properties read here return fields assigned just above, so those assignments
			// must stay first. For id 1234, version 3 and label "3.1" the suffix is " [1234 V3
			// 3.1]". Without a label it is " [1234 V3]", and with no version either it is "
			// [1234]".
			var displaySuffix = !string.IsNullOrEmpty(versionReal)
				? $" [{DocumentId} V{VersionNumber} {versionReal}]"
				: (VersionNumber.HasValue ? $" [{DocumentId} V{VersionNumber}]" : $" [{DocumentId}]");

			if (localFilePath != null)
			{
				// A local copy is marked in the display name and uses the local path itself as its
				// resource path.
				displaySuffix += " (local)";
				//do not escape
				m_ResourcePath = localFilePath;
			}
			else
			{
				// The remote resource path joins the lowercased source, file name, id, version and
				// optional label with colons, e.g. netdocuments:<name>:1234:3:3.1. A null version
				// leaves an empty segment.
				var versionPart = string.IsNullOrEmpty(versionReal) ? string.Empty : $":{versionReal}";
				//do not escape
				m_ResourcePath = $"{Source.ToString().ToLowerInvariant()}:{OriginalFileName}:{DocumentId}:{VersionNumber}{versionPart}";
			}

			m_DisplayFileName = OriginalFileName.WithSuffix(displaySuffix);
		}

		public string DmsLink => m_dmsLink;

		public string DocumentId => m_DocumentId;

		public string DocumentScope => string.Empty;

		/// <summary>
		/// Invariant culture keeps the number text the same under any user locale.
		/// </summary>
		public string Version => VersionNumber?.ToString(System.Globalization.CultureInfo.InvariantCulture);

		internal int? VersionNumber => m_VersionNumber;

		public string VersionReal => m_VersionReal;

		/// <summary>
		/// Takes the text before the first dot, so "3.1" yields "3"; a null label yields null.
		/// </summary>
		public string MajorVersion => VersionReal?.Split('.')[0];

		/// <summary>
		/// Prefers the label and falls back to the plain version number text.
		/// </summary>
		public string DisplayVersion => !string.IsNullOrEmpty(VersionReal) ? VersionReal : Version;

		public FilePath LocalFilePath => m_LocalFilePath;

		public string ModifiedDateText => m_ModifiedDateText;

		public string ModifiedByText => m_ModifiedByText;

		public string DescriptionText => m_DescriptionText;

		public FileSource Source => FileSource.NetDocuments;

		public string ResourcePath => m_ResourcePath;

		public FileName DisplayFileName => m_DisplayFileName;

		public FileName OriginalFileName => m_OriginalFileName;

		public bool Equals(IInputFile other)
		{
			if (!(other is NetDocsFileDescriptor e)) return false;
			return Equals((object)e);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj)) return true;

			if (!(obj is NetDocsFileDescriptor o)) return false;
			if (!OriginalFileName.Equals(o.OriginalFileName)) return false;
			if (!DocumentId.Equals(o.DocumentId, StringComparison.Ordinal)) return false;
			if (!(VersionNumber == o.VersionNumber)) return false;
			// Two remote descriptors with matching name, id and version are equal, while a local
			// one never equals a remote one.
			if (LocalFilePath == null && o.LocalFilePath == null) return true;
			if (LocalFilePath == null || o.LocalFilePath == null) return false;
			return LocalFilePath.ToString() == o.LocalFilePath.ToString();
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hash = 17;
				hash = (hash * 23) + OriginalFileName.GetHashCode();
				hash = (hash * 23) + DocumentId.GetHashCode();
				hash = (hash * 23) + (VersionNumber?.GetHashCode() ?? 0);
				hash = (hash * 23) + (LocalFilePath?.GetHashCode() ?? 0);
				return hash;
			}
		}

		/// <summary>
		/// Like the one-argument overload below, but it also records the version label and skips
		/// the debug logging.
		/// </summary>
		internal static NetDocsFileDescriptor FromDocumentInfo(IDocumentInfo result, string versionLabel)
		{
			return new NetDocsFileDescriptor(
				fileName: FileName.Parse(result.FileName),
				documentId: result.Identifier,
				versionNumber: result.Version,
				versionReal: versionLabel);
		}

		/// <summary>
		/// The copy takes the new extension and version but gets no local path, so it is always in
		/// remote form. It keeps the DMS link and replaces the metadata texts with the given ones.
		/// </summary>
		public NetDocsFileDescriptor With(int versionNumber, FileExtension extension, string versionReal = null, 
			string modifiedDateText = null, string modifiedByText = null, string descriptionText = null)
		{
			return new NetDocsFileDescriptor(
				fileName: OriginalFileName with { Extension = extension },
				documentId: DocumentId,
				versionNumber: versionNumber,
				versionReal: versionReal,
				modifiedDateText: modifiedDateText,
				modifiedByText: modifiedByText,
				descriptionText: descriptionText,
				dmsLink: DmsLink
				);
		}

		public NetDocsFileDescriptor WithDmsLink(string dmsLink)
		{
			return new NetDocsFileDescriptor(
				fileName: OriginalFileName,
				documentId: DocumentId,
				versionNumber: VersionNumber,
				versionReal: VersionReal,
				localFilePath: LocalFilePath,
				modifiedDateText: ModifiedDateText,
				modifiedByText: ModifiedByText,
				descriptionText: DescriptionText,
				dmsLink: dmsLink);
		}

		/// <summary>
		/// Returns the input unchanged when the id is empty, when the application URL is blank, or
		/// when building the link throws; an exception is logged as a warning.
		/// </summary>
		public static NetDocsFileDescriptor AttachDmsLink(NetDocsFileDescriptor descriptor, INetDocsSession session)
		{
			try
			{
				if (string.IsNullOrEmpty(descriptor.DocumentId))
				{
					return descriptor;
				}
				// Trailing slashes are trimmed so the joined link has exactly one slash before
				// neWeb2.
				var appUrl = NetDocsSessionHelper.ApplicationUrl(session)?.TrimEnd('/');
				if (!string.IsNullOrWhiteSpace(appUrl))
				{
					return descriptor.WithDmsLink($"{appUrl}/neWeb2/goid.aspx?id={descriptor.DocumentId}");
				}
			}
			catch (Exception e)
			{
				LOG.Warn("Failed to construct DMS link for NetDocuments file descriptor", e);
			}

			return descriptor;
		}

		public static NetDocsFileDescriptor Build(FileName fileName, string documentId, int? versionNumber, string versionReal = null)
		{
			return new NetDocsFileDescriptor(fileName, documentId, versionNumber, versionReal);
		}

		/// <summary>
		/// Used for files found in the echo folder; the local path puts the descriptor in local
		/// form.
		/// </summary>
		internal static NetDocsFileDescriptor FromEchoPath(FileName fileName, string documentId, int? versionNumber, FilePath localPath, string versionReal = null)
		{
			return new NetDocsFileDescriptor(fileName, documentId, versionNumber, versionReal, localFilePath: localPath);
		}

		internal static NetDocsFileDescriptor FromDocumentInfo(IDocumentInfo result)
		{
			string resultString = result.InfoToString();
			LOG.Debug(resultString);

			return new NetDocsFileDescriptor(
				fileName: FileName.Parse(result.FileName),
				documentId: result.Identifier,
				versionNumber: result.Version
				);
		}

		internal static NetDocsFileDescriptor FromDocumentInfo(NdDocumentInfo result, FilePath localPath)
		{
			string resultString = result.InfoToString();
			LOG.Debug(resultString);

			return new NetDocsFileDescriptor(
				fileName: FileName.Parse(result.FileName),
				documentId: result.Identifier,
				versionNumber: result.Version,
				localFilePath: localPath
			);
		}
	}
}
