/*
 * Models a markup-compatibility alternate-content block whose children are choice and fallback
 * branches, in two flavours: one that sits inside a paragraph as a run and one that sits at block
 * level. The base class holds the three compatibility attributes as read-only values fixed at
 * construction and exposes the branches by type. The run flavour also carries run style, a
 * hidden-text flag and run ids, writes them on an enclosing w:r around the mc:AlternateContent
 * element, and wraps that run in its revision element when one is set. The block flavour emits the
 * mc:AlternateContent element alone.
 */
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content;

public abstract partial class AlternateContent : RevisableDocxContentContainer<AlternateContent>
{
	/// <summary>
	/// Properties are set before the children are added.
	/// </summary>
	/// <summary>
	/// Copies the compatibility attributes, the revision and the branches
	/// (branches that already have a parent are cloned as they are added).
	/// </summary>
	protected AlternateContent(AlternateContent other)
		: this(other.Elements(), other.Ignorable, other.MustUnderstand, other.ProcessContent)
	{
		// The delegated constructor has no revision parameter, so the revision is copied here
		// after the branches are added.
		Revision = other.Revision;
	}

	protected AlternateContent(
		IEnumerable<IDocxContent> content,
		string? ignorable,
		string? mustUnderstand,
		string? processContent)
	{
		Ignorable = ignorable;
		MustUnderstand = mustUnderstand;
		ProcessContent = processContent;
		Add(content);
	}

	public string? Ignorable { get; }

	public string? MustUnderstand { get; }

	public string? ProcessContent { get; }

	/// <summary>
	/// Yields every choice branch in child order; may be empty.
	/// </summary>
	public IEnumerable<AlternateContentChoice> Choices => Elements<AlternateContentChoice>();

	/// <summary>
	/// Only the first fallback child is returned, and null when there is none.
	/// </summary>
	public AlternateContentFallback? Fallback => Elements<AlternateContentFallback>()
		.FirstOrDefault();
}

internal sealed class RunAlternateContentCore : AlternateContent, IStyledRunContent, Custom.IRedlineHiddenAnnotation, Custom.IRunProvenance
{
	public RunAlternateContentCore(
		IEnumerable<IDocxContent> content,
		string? ignorable,
		string? mustUnderstand,
		string? processContent) : base(content, ignorable, mustUnderstand, processContent)
	{
	}

	private RunAlternateContentCore(RunAlternateContentCore other) : base(other)
	{
		Style = other.Style;
		RedlineHidden = other.RedlineHidden;
		RunIds = other.RunIds;
	}

	/// <summary>
	/// Starts as a style with empty run properties, so Style is not null unless a caller assigns
	/// null to the property directly.
	/// </summary>
	public Style<RunProperties> Style { get; set; } = new Style<RunProperties>
	{
		Properties = RunProperties.Empty
	};

	// Explicit interface implementation to return the interface type for fluent chaining
	IStyledRunContent IStyledRunContent.SetStyle(Style<RunProperties>? style) => SetStyle(style);

	// Public method that returns the specific type for non-interface usage
	public RunAlternateContentCore SetStyle(Style<RunProperties>? style)
	{
		// Passing null restores the empty default instead of storing null.
		Style = style ?? new Style<RunProperties> { Properties = RunProperties.Empty };
		return this;
	}

	public bool RedlineHidden { get; set; }
	public IReadOnlyList<string> RunIds { get; set; } = [];

	public override DocxContent Clone() => new RunAlternateContentCore(this);

	/// <summary>
	/// Only the three compatibility attributes carry over; style, hidden flag, run ids and revision
	/// keep their defaults.
	/// </summary>
	public override DocxContentContainer CloneWithoutChildren() => new RunAlternateContentCore([],
		Ignorable,
		MustUnderstand,
		ProcessContent);

	/// <summary>
	/// Lazy iterator: nothing is built until enumerated, and each enumeration builds a new w:r.
	/// </summary>
	public override IEnumerable<XElement> ToXElement(IModelPartContext part)
	{
		var r = new XElement(XNames.W.r);

		// Run properties go in before the alternate content.
		if (!Style.IsEmpty)
			r.Add(Style.ToXElement());

		if (RedlineHidden)
			r.Add(new XAttribute(DR.hiddenText, "1"));

		// Provenance is written before the mc:AlternateContent child is appended, so any child
		// elements it adds come first.
		Custom.RunProvenance.Write(r, RunIds);

		r.Add(
			new XElement(
				XNames.MC.AlternateContent,
				Conversions.ToAttributeIfNotNull(XNames.MC.Ignorable, Ignorable),
				Conversions.ToAttributeIfNotNull(XNames.MC.MustUnderstand, MustUnderstand),
				Conversions.ToAttributeIfNotNull(XNames.MC.ProcessContent, ProcessContent),
				Elements()
					.SelectMany(e => e.ToXElement(part))
					.ToArray()));

		// With no revision the w:r itself is yielded; otherwise it becomes the only child of the
		// revision element.
		yield return r.Wrap(Revision);
	}
}

internal sealed class BlockAlternateContentCore : AlternateContent, IBlockContent
{
	public BlockAlternateContentCore(
		IEnumerable<IDocxContent> content,
		string? ignorable,
		string? mustUnderstand,
		string? processContent) : base(content, ignorable, mustUnderstand, processContent)
	{
	}

	private BlockAlternateContentCore(BlockAlternateContentCore other) : base(other)
	{
	}

	public override DocxContent Clone() => new BlockAlternateContentCore(this);

	public override DocxContentContainer CloneWithoutChildren() => new BlockAlternateContentCore(
		[],
		Ignorable,
		MustUnderstand,
		ProcessContent);

	/// <summary>
	/// No w:r, run properties or revision wrapper are emitted here.
	/// </summary>
	public override IEnumerable<XElement> ToXElement(IModelPartContext part)
	{
		yield return new XElement(
			XNames.MC.AlternateContent,
			Conversions.ToAttributeIfNotNull(XNames.MC.Ignorable, Ignorable),
			Conversions.ToAttributeIfNotNull(XNames.MC.MustUnderstand, MustUnderstand),
			Conversions.ToAttributeIfNotNull(XNames.MC.ProcessContent, ProcessContent),
			Elements()
				.SelectMany(e => e.ToXElement(part))
				.ToArray());
	}
}
