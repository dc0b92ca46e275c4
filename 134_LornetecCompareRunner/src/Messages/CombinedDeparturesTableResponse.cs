/*
 * Response record carrying the output path and format, built either from a request id and context
 * id or directly from the originating request.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;

using Newtonsoft.Json;

namespace Lornetec.CompareRunner.Messages;

[Serializable]
[DataContract]
public record CombinedDeparturesTableResponse : ResponseBase
{
	/// <summary>
	/// Json.NET uses this constructor when deserializing a response.
	/// </summary>
	[JsonConstructor]
	public CombinedDeparturesTableResponse(string requestId, ContextId requestContextId)
			: base(requestId, requestContextId) {}

	public CombinedDeparturesTableResponse(CombinedDeparturesTableRequestBase request) : base(request) {}

	[DataMember]
	public required FilePath OutputPath { get; init; }

	[DataMember]
	public required CombinedDeparturesTableFormat OutputFormat { get; init; }
}
