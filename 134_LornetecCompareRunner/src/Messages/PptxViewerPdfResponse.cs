using System;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Messages
{
	/// <summary>
	/// The successful response from a <see cref="PptxViewerPdfRequest"/>,
	/// containing the path to the generated PDF.
	/// </summary>
	[Serializable]
	[DataContract]
	public sealed record PptxViewerPdfResponse : ResponseBase
	{
		/// <summary>
		/// Constructor for deserialisation. Please Use the PptxViewerPdfResponse(PptxViewerPdfRequest request) constructor when constructing manually.
		/// </summary>
		[JsonConstructor]
		public PptxViewerPdfResponse(
		   string requestId,
		   ContextId requestContextId
		)
			: base(requestId, requestContextId)
		{
		}

		/// <summary>
		/// Use this constructor when replying to a request, so the reply is matched to that
		/// request; the other constructor exists for deserialisation.
		/// </summary>
		public PptxViewerPdfResponse(PptxViewerPdfRequest request)
			: base(request)
		{
		}

		/// <summary>
		/// The path to the generated PDF file.
		/// </summary>
		[DataMember]
		public required FilePath PdfFilePath { get; init; }

		/// <summary>
		/// The number of pages requested for preview, or 0 if a full conversion was done.
		/// </summary>
		[DataMember]
		public int RequestedPageCount { get; init; }
	}
}
