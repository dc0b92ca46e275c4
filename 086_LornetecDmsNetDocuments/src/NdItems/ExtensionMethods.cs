/*
 * Formats NetDocuments document and attachment info objects as labelled multi-line text, and turns
 * a selected-document collection into NetDocsFileDescriptor values. Three InfoToString overloads
 * write the same header and field lines, each ending in a line break, and return an empty string
 * for null. InfoCollectionToString concatenates the per-item text, and ToNetDocsFileDescriptors
 * maps each item through NetDocsFileDescriptor.FromDocumentInfo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Lornetec.Dms.NetDocuments.Adapters;
using NetDocuments.Client.COM.Interfaces;
using NetDocuments.Client.COM.Models;

namespace Lornetec.Dms.NetDocuments.NdItems
{
	public static class ExtensionMethods
	{
		public static string InfoToString(this IDocumentInfo documentInfo)
		{
			if (documentInfo != null)
			{
				var s = new StringBuilder();
				s.AppendLine("DocumentInfo:");
				// The IFormatProvider overload of AppendLine formats interpolated values such as
				// LastModified with the invariant culture, so the text does not vary with the
				// machine's locale.
				s.AppendLine(CultureInfo.InvariantCulture, $"    Cabinet - {documentInfo.Cabinet}");
				s.AppendLine(CultureInfo.InvariantCulture, $"    CreatedBy - {documentInfo.CreatedBy}");
				s.AppendLine(CultureInfo.InvariantCulture, $"    FileName - {documentInfo.FileName}");
				s.AppendLine(CultureInfo.InvariantCulture, $"    Identifier - {documentInfo.Identifier}");
				s.AppendLine(CultureInfo.InvariantCulture, $"    LastModified - {documentInfo.LastModified}");
				s.AppendLine(CultureInfo.InvariantCulture, $"    Version - {documentInfo.Version}");
				s.AppendLine(CultureInfo.InvariantCulture, $"    IsOfficialVersion - {documentInfo.IsOfficialVersion}");

				return s.ToString();
			}

			return string.Empty;
		}

		public static string InfoToString(this IDocumentInfo3 documentInfo)
		{
			if (documentInfo != null)
			{
				var s = new StringBuilder();
				s.AppendLine("DocumentInfo:");
				s.AppendLine(CultureInfo.InvariantCulture, $"    Cabinet - {documentInfo.Cabinet}");
				s.AppendLine(CultureInfo.InvariantCulture, $"    CreatedBy - {documentInfo.CreatedBy}");
				s.AppendLine(CultureInfo.InvariantCulture, $"    FileName - {documentInfo.FileName}");
				s.AppendLine(CultureInfo.InvariantCulture, $"    Identifier - {documentInfo.Identifier}");
				s.AppendLine(CultureInfo.InvariantCulture, $"    LastModified - {documentInfo.LastModified}");
				s.AppendLine(CultureInfo.InvariantCulture, $"    Version - {documentInfo.Version}");
				// VersionLabel appears only in this IDocumentInfo3 overload; the other fields
				// match the IDocumentInfo overload.
				s.AppendLine(CultureInfo.InvariantCulture, $"    VersionLabel - {documentInfo.VersionLabel}");
				s.AppendLine(CultureInfo.InvariantCulture, $"    IsOfficialVersion - {documentInfo.IsOfficialVersion}");
				return s.ToString();
			}

			return string.Empty;
		}

		public static string InfoToString(this NdDocumentInfo documentInfo)
		{
			if (documentInfo != null)
			{
				var s = new StringBuilder();
				s.AppendLine("DocumentInfo:");
				s.AppendLine(CultureInfo.InvariantCulture, $"    Cabinet - {documentInfo.Cabinet}");
				s.AppendLine(CultureInfo.InvariantCulture, $"    CreatedBy - {documentInfo.CreatedBy}");
				s.AppendLine(CultureInfo.InvariantCulture, $"    FileName - {documentInfo.FileName}");
				s.AppendLine(CultureInfo.InvariantCulture, $"    Identifier - {documentInfo.Identifier}");
				s.AppendLine(CultureInfo.InvariantCulture, $"    LastModified - {documentInfo.LastModified}");
				// This overload writes no IsOfficialVersion line, so its output is one line
				// shorter than the IDocumentInfo version.
				s.AppendLine(CultureInfo.InvariantCulture, $"    Version - {documentInfo.Version}");

				return s.ToString();
			}

			return string.Empty;
		}

		public static string AttachmentInfoToString(this IDocumentAttachmentInfo documentAttachmentInfo)
		{
			var s = new StringBuilder();
			s.AppendLine(CultureInfo.InvariantCulture, $"Attachment:");
			// Attachment fields are indented with a tab, while document fields use four spaces.
			s.AppendLine(CultureInfo.InvariantCulture, $"\tAttachment Type - {documentAttachmentInfo.AttachmentType}");
			s.AppendLine(CultureInfo.InvariantCulture, $"\tAttachment DocumentId - {documentAttachmentInfo.DocumentId}");
			s.AppendLine(CultureInfo.InvariantCulture, $"\tAttachment Name - {documentAttachmentInfo.Name}");
			s.AppendLine(CultureInfo.InvariantCulture, $"\tAttachment Description - {documentAttachmentInfo.Description}");
			return s.ToString();
		}

		public static string InfoCollectionToString(this IDocumentInfoCollection documentInfoCollection)
		{
			if (documentInfoCollection != null)
			{
				var s = new StringBuilder();
				s.AppendLine("DocumentInfo collection:");

				// Each item's text already ends in a line break, so Append places entries one
				// after another under the collection header. An empty collection yields just the
				// header line.
				for (var i = 0; i < documentInfoCollection.Count; i++)
					s.Append(documentInfoCollection[i]
								 .InfoToString());

				return s.ToString();
			}

			return string.Empty;
		}

		public static IEnumerable<NetDocsFileDescriptor> ToNetDocsFileDescriptors(
			this IDocumentInfoCollection? selectedDocuments)
		{
			// A null collection gives an empty sequence rather than throwing. Cast and Select are
			// deferred, so items are read and converted only when the caller enumerates the
			// result.
			return selectedDocuments == null
					   ? Enumerable.Empty<NetDocsFileDescriptor>()
					   : selectedDocuments.Cast<IDocumentInfo>()
										  .Select(NetDocsFileDescriptor.FromDocumentInfo);
		}
	}
}
