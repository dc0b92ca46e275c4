/*
 * Declares a fixed set of entities, each pairing a name with two table names, and gathers them
 * into one ordered list.
 */
using System.Collections.Generic;

namespace Lornetec.Bind.Engine.Matter;

/// <summary>
/// Record equality compares Name, Table and BaseTable, so equal values match.
/// </summary>
public sealed record SnapshotEntity(string Name, string Table, string BaseTable)
{
	/// <summary>
	/// Returns only Name, so interpolation prints e.g. "matter" instead of all three fields.
	/// </summary>
	public override string ToString() => Name;
}

public static class SnapshotEntities
{
	public static readonly SnapshotEntity Matter = new("matter", "snap_matter", "base_matter");
	public static readonly SnapshotEntity Source = new("source", "snap_source", "base_source");
	public static readonly SnapshotEntity Document = new("document", "snap_document", "base_document");
	public static readonly SnapshotEntity Bundle = new("bundle", "snap_bundle", "base_bundle");
	public static readonly SnapshotEntity Node = new("node", "snap_node", "base_node");
	public static readonly SnapshotEntity AssignedIdentifier = new("identifier", "snap_identifier", "base_identifier");
	public static readonly SnapshotEntity Mark = new("mark", "snap_mark", "base_mark");

	/// <summary>
	/// These tables drop the snap_ prefix; each base table is base_ plus the table name.
	/// </summary>
	public static readonly SnapshotEntity RulePack = new("rulePack", "rule_packs", "base_rule_packs");
	public static readonly SnapshotEntity Template = new("template", "templates", "base_templates");
	public static readonly SnapshotEntity Audience = new("audience", "audiences", "base_audiences");
	public static readonly SnapshotEntity RedactionSet = new("redactionSet", "sets", "base_sets");
	public static readonly SnapshotEntity Term = new("term", "terms", "base_terms");

	/// <summary>
	/// Holds all twelve entities in declaration order, Matter first and Term last.
	/// </summary>
	public static readonly IReadOnlyList<SnapshotEntity> All =
		[
			Matter, Source, Document, Bundle, Node, AssignedIdentifier, Mark,
			RulePack, Template, Audience, RedactionSet, Term,
		];
}
