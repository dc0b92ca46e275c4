using System;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.DesktopCommunicationUtils;

namespace Lornetec.CompareRunner.Messages
{
	/// <summary>
	/// The successful response from a <see cref="PowerPointRedlineRequest"/>,
	/// containing paths to the generated redlined PPTX and optional ChangeList files.
	/// </summary>
	[Serializable]
	[DataContract]
	public sealed record PowerPointRedlineResponse : ResponseBase
	{
		/// <summary>
		/// Constructor for deserialisation. Please Use the PowerPointRedlineResponse(PowerPointRedlineRequest request) constructor when constructing manually.
		/// </summary>
		[JsonConstructor]
		public PowerPointRedlineResponse(
		   string requestId,
		   ContextId requestContextId
		)
			: base(requestId, requestContextId)
		{
		}

		/// <summary>
		/// Builds a reply tied to the request it answers, so the reply carries that request's
		/// identity and context.
		/// </summary>
		public PowerPointRedlineResponse(PowerPointRedlineRequest request)
			: base(request)
		{
		}

		/// <summary>
		/// The path to the generated redlined PowerPoint file.
		/// </summary>
		[DataMember]
		public required FilePath PowerPointRedlineFilePath { get; init; }

		/// <summary>
		/// The path to the AgreementChangeList for the comparison, or null if not requested.
		/// The main redline output is through the Gateway Api, which requires this to be compressed.
		/// </summary>
		[DataMember]
		public required FilePath PptxChangeListFilePath { get; init; }

	}
}
