using System;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Messages
{
	/// <summary>
	/// Converts a PowerPoint presentation to PDF.
	/// </summary>
	[Serializable]
	[DataContract]
	public sealed record PptxViewerPdfRequest : RequestBase
	{
		/// <summary>
		/// Only the context goes through the constructor; the input path is required in the
		/// initializer, while preview and comments default to false when left unset.
		/// </summary>
		public PptxViewerPdfRequest(
			ContextId ContextId
		) : base(ContextId)
		{
		}

		/// <summary>
		/// The path to the input PPTX file.
		/// </summary>
		[DataMember]
		public required FilePath InputFilePath { get; init; }

		/// <summary>
		/// Whether to generate a truncated preview (first N pages).
		/// </summary>
		[DataMember]
		public bool GeneratePreview { get; init; }

		/// <summary>
		/// Whether to show comments in the PDF output.
		/// </summary>
		[DataMember]
		public bool ShowComments { get; init; }

		/// <summary>
		/// Exposes the context for positional deconstruction, in the same way as the other
		/// requests.
		/// </summary>
		public void Deconstruct(out ContextId ContextId)
		{
			ContextId = base.ContextId;
		}
	}
}
