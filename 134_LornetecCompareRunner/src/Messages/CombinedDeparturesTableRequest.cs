/*
 * Declares the request messages for building a combined departures table. An abstract base record
 * holds the shared inputs: output format, right file display names, redline settings, change list,
 * clause and template paths, optional report paths and annotations. Two concrete records add a
 * left file display name, which is required for one-to-many but optional for timeline.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.Culture;
using Lornetec.Culture.il8n;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// Common properties for the one-to-many and timeline combined departures tables.
/// </summary>
[Serializable]
[DataContract]
public abstract record CombinedDeparturesTableRequestBase : RequestBase
{
	protected CombinedDeparturesTableRequestBase(ContextId ContextId)
		: base(ContextId)
	{
		// The constructor body runs before object-initializer assignments, so a Culture given in
		// the initializer replaces this default.
		Culture = CultureManager.CurrentCulture;
	}

	[DataMember]
	public required CombinedDeparturesTableFormat OutputFormat { get; init; }

	/// <summary>
	/// Unlike the init-only members, these use set and can be reassigned after construction.
	/// </summary>
	[DataMember]
	public required FileName[] RightFileDisplayNames { get; set; }

	[DataMember]
	public required RedlineSettings RedlineSettings { get; set; }

	[DataMember]
	public required FilePath[] ChangeListPaths { get; init; }

	[DataMember]
	public required FilePath[] ClausesPaths { get; init; }

	[DataMember]
	public required FilePath DeparturesTableTemplateDocx { get; init; }

	[DataMember]
	public FilePath[]?	ChangesReportPaths { get; init; }

	[DataMember]
	public FilePath[]? CommentsReportPaths { get; init; }

	[DataMember]
	public CombinedDeparturesAnnotation[]? Annotations { get; init; }

	[DataMember]
	public bool FullClauseText { get; init; }

	/// <summary>
	/// Defaults to the current culture.
	/// </summary>
	[DataMember]
	public SupportedCulture Culture { get; init; }
}

/// <summary>
/// String members start as empty rather than null when built in code. OriginalParagraphIndex is
/// nullable and may be left unset.
/// </summary>
[Serializable]
[DataContract]
public sealed record CombinedDeparturesAnnotation
{
	[DataMember]
	public int? OriginalParagraphIndex { get; init; }

	[DataMember]
	public int ColumnIndex { get; init; }

	[DataMember]
	public string StatusLabel { get; init; } = "";

	[DataMember]
	public string Note { get; init; } = "";

	[DataMember]
	public string RowKey { get; init; } = "";
}

[Serializable]
[DataContract]
public record OneToManyCombinedDeparturesTableRequest(ContextId ContextId)
		: CombinedDeparturesTableRequestBase(ContextId)
{
	[DataMember]
	public required FileName LeftFileDisplayName { get; set; }
}

[Serializable]
[DataContract]
public record TimelineCombinedDeparturesTableRequest(ContextId ContextId)
		: CombinedDeparturesTableRequestBase(ContextId)
{
	/// <summary>
	/// Not required here, unlike the one-to-many request, so a timeline request may omit it.
	/// </summary>
	[DataMember]
	public FileName LeftFileDisplayName { get; set; }
}
