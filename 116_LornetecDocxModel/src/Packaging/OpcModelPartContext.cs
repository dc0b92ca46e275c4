/*
 * Adapts an OPC package part to the model's part-context interface, exposing its URI, content
 * type, stream and relationships. Each package relationship is wrapped as a ModelRelationship. Its
 * target context is a new adapter over the resolved part, or null when the target does not resolve
 * to a part in the same package. Because adapters are created anew on every lookup, part identity
 * is judged by owning package and part name. Copying a relationship pulls the target graph from
 * another adapter's package into this part's package.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Opc;

namespace Lornetec.Docx.Model.Packaging;

internal sealed class OpcModelPartContext(OpcPart part) : IModelPartContext
{
	// Kept as a field so another context's part can be compared and copied from.
	private readonly OpcPart part = part;

	public Uri Uri => part.Uri;

	public string ContentType => part.ContentType;

	public Stream OpenRead()
	{
		return part.OpenRead();
	}

	/// <summary>
	/// A new list and new target adapters are built on every read of this property.
	/// </summary>
	public IReadOnlyList<ModelRelationship> Relationships => [
		..part.Owner.GetRelationships(Source)
			.Select(relationship =>
			{
				return new ModelRelationship(
					this,
					relationship.Id,
					relationship.RelationshipType,
					relationship.TargetMode == OpcTargetMode.Internal ? ModelRelationshipTargetMode.Internal : ModelRelationshipTargetMode.External,
					relationship.SerializedTarget,
					relationship.ExternalUri,
					relationship.ResolvedPartName is { } resolvedPartName && part.Owner.TryGetPart(resolvedPartName, out var resolvedPart)
						? new OpcModelPartContext(resolvedPart)
						: null);
			})
	];

	public bool TryGetRelationship(string id, [NotNullWhen(true)] out ModelRelationship? relationship)
	{
		if (part.Owner.TryGetRelationship(Source, id, out var opcRelationship))
		{
			relationship = new ModelRelationship(
				this,
				opcRelationship.Id,
				opcRelationship.RelationshipType,
				opcRelationship.TargetMode == OpcTargetMode.Internal ? ModelRelationshipTargetMode.Internal : ModelRelationshipTargetMode.External,
				opcRelationship.SerializedTarget,
				opcRelationship.ExternalUri,
				opcRelationship.ResolvedPartName is { } resolvedPartName && part.Owner.TryGetPart(resolvedPartName, out var resolvedPart)
						? new OpcModelPartContext(resolvedPart)
						: null);
			return true;
		}

		relationship = null;
		return false;
	}

	public bool IsSamePart(IModelPartContext other)
	{
		// Distinct adapter instances match when they wrap parts with the same name in the same
		// package object.
		return other is OpcModelPartContext context &&
			ReferenceEquals(part.Owner, context.part.Owner) &&
			part.Name == context.part.Name;
	}

	public string CopyRelationshipAndTarget(ModelRelationship relationship)
	{
		// Only relationships whose source is an OPC-backed context can be copied; any other source
		// throws NotSupportedException.
		if (relationship.Source is not OpcModelPartContext sourceContext)
		{
			throw new NotSupportedException("Relationship adapters must use the same package backend.");
		}

		// The copy gets a new id from this part's own relationship sequence rather than reusing
		// the source relationship's id.
		var destinationId = part.Owner.NextRelationshipId(Source);
		return part.Owner.CopyRelationshipAndTargetGraph(
			sourceContext.part.Owner,
			sourceContext.Source,
			relationship.Id,
			Source,
			destinationId);
	}

	/// <summary>
	/// A new relationship source is built from the part name on each access.
	/// </summary>
	private OpcRelationshipSource Source => OpcRelationshipSource.ForPart(part.Name);
}
