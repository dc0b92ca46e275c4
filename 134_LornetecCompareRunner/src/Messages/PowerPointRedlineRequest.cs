using Lornetec.Pptx.Redline;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;
using System;
using System.Runtime.Serialization;

namespace Lornetec.CompareRunner.Messages
{
	/// <summary>
	/// Runs a redline of two presentations.
	/// </summary>
	[Serializable]
	[DataContract]
	public sealed record PowerPointRedlineRequest : RequestBase
	{
		/// <summary>
		/// The request's context is supplied here and passed to the base; the file paths, config
		/// and change list flag are required members and must be set in the object initializer.
		/// </summary>
		public PowerPointRedlineRequest(
			ContextId ContextId
		) : base(ContextId)
		{
		}

		/// <summary>
		/// The path to the left presentation file.
		/// </summary>
		[DataMember]
		public required FilePath LeftPowerPointFilePath { get; init; }

		/// <summary>
		/// The path to the right presentation file.
		/// </summary>
		[DataMember]
		public required FilePath RightPowerPointFilePath { get; init; }

		/// <summary>
		/// The redline configuration settings.
		/// </summary>
		[DataMember]
		public required PowerPointRedlineConfig RedlineConfig { get; init; }

		/// <summary>
		/// Whether to generate a ChangeList (_changelist.json.gz) file alongside the redlined output,
		/// used for agreement timeline analysis.
		/// </summary>
		[DataMember]
		public required bool GenerateChangeList { get; init; }

		/// <summary>
		/// Lets callers pattern match or deconstruct the request into its context without reaching
		/// into the base record.
		/// </summary>
		public void Deconstruct(out ContextId ContextId)
		{
			ContextId = base.ContextId;
		}
	}
}
