/*
 * Copies XML subtrees from the content part into the revision part. ImportContentSubtree clones
 * through CloneElementAndUpdateRelationships, then strips DR.uuid attributes from the clone and
 * all its descendants. Finally it rewrites styles through the shared ContentStyleMap.
 */
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

using System;
using System.Linq;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Media referenced by revision XML must travel with its content subtree.
/// </summary>
internal sealed class MediaImporter
{
	private readonly IReadOnlyDocxPart _contentPart;
	private readonly DocxPart _revisionPart;
	private readonly ContentStyleMap _styles;


	public MediaImporter(IReadOnlyDocxPart contentPart, DocxPart revisionPart, ContentStyleMap styles)
	{
		_contentPart = contentPart;
		_revisionPart = revisionPart;
		_styles = styles;
	}


	public ContentStyleMap Styles => _styles;

	/// <summary>
	/// True only when the node's topmost ancestor is the content part's root; false whenever that
	/// part has no root.
	/// </summary>
	public bool IsContent(IReadOnlyXElement node)
	{
		var root = _contentPart.XRoot;
		return root is not null && node.AncestorsAndSelf().Last() == root;
	}

	public XElement ImportContent(IReadOnlyXElement embed)
		=> ImportContentSubtree(embed);

	/// <summary>
	/// Unlike ImportContentSubtree, this only clones and strips DR.uuid, with no relationship
	/// update and no style rewrite.
	/// </summary>
	public static XElement CloneStructure(IReadOnlyXElement embed)
	{
		var clone = embed.Clone();
		clone.DescendantsAndSelf().Attributes(DR.uuid).ToArray().Remove();
		return clone;
	}

	public XElement ImportContentSubtree(IReadOnlyXElement subtree)
	{
		var clone = subtree.CloneElementAndUpdateRelationships(
			_contentPart,
			_revisionPart,
			false);
		clone.DescendantsAndSelf().Attributes(DR.uuid).ToArray().Remove();
		_styles.Rewrite(clone);
		return clone;
	}
}
