namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// Story region whose <see cref="DocumentBlock"/> content depends
/// on the per-page <c>NUMPAGES</c> / <c>PAGE</c> field values.
/// At composition time
/// <see cref="ForPage(Func{FieldKind,string,string})"/> is called once per page
/// to materialise the blocks the Word renderer would have drawn.
///
/// <para>
/// The page-dependent variants are enumerated at parse time and each
/// rendered once; the per-page accessor picks one. A story without
/// such conditional content stays a plain
/// <see cref="System.Collections.Generic.IReadOnlyList{T}"/>, so the
/// (common) single-page document pays no per-page evaluation cost.
/// </para>
/// </summary>
internal sealed class PageConditionalStory :
	IReadOnlyList<DocumentBlock>
{
	#region Fields
	/// <summary>
	/// Indexer, Count and enumeration all read this list alone, so code that walks the story as a
	/// plain list sees the default content and never a page-dependent variant.
	/// </summary>
	private IReadOnlyList<DocumentBlock> defaultBlocks;
	/// <summary>
	/// Stored only to be handed back through Variants; ForPage never reads it, so the projection
	/// alone decides which list a page gets.
	/// </summary>
	private IReadOnlyList<IReadOnlyList<DocumentBlock>> variants;
	private Func<
		Func<FieldKind, string, string>,
		IReadOnlyList<DocumentBlock>>
		select;
	#endregion


	#region Constructors / destructor
	/// <summary>
	/// Construct a page-conditional story from its default block list,
	/// the distinct page-dependent block lists reachable from it, and
	/// the projection that materialises the story's blocks for one
	/// page.
	/// </summary>
	/// <param name="blocks">
	/// Default blocks, used when no per-page resolver is at hand. Backs
	/// enumeration, <see cref="Count"/> and the indexer.
	/// </param>
	/// <param name="variants">
	/// The distinct page-dependent block lists. Empty when no
	/// page-dependent content exists.
	/// </param>
	/// <param name="select">
	/// Projection from a per-page resolver to the page's block list.
	/// </param>
	public PageConditionalStory(
		IReadOnlyList<DocumentBlock> blocks,
		IReadOnlyList<IReadOnlyList<DocumentBlock>> variants,
		Func<Func<FieldKind, string, string>,
			IReadOnlyList<DocumentBlock>> select)
	{
		// The lists are kept as given, not copied, so a caller that changes one after construction
		// changes what this story reports.
		defaultBlocks = blocks;
		this.variants = variants;
		this.select = select;
	}
	#endregion


	#region Properties
	/// <summary>
	/// The distinct page-dependent block lists. Empty when no
	/// page-dependent content exists.
	/// </summary>
	public IReadOnlyList<IReadOnlyList<DocumentBlock>> Variants
		=> variants;
	#endregion


	#region Methods
	/// <summary>
	/// Materialise the block list for one page by applying the story's
	/// projection to <paramref name="pageFieldValue"/>.
	/// </summary>
	/// <param name="pageFieldValue">
	/// Resolver mapping a page field kind and its instruction text to
	/// the value shown on this page.
	/// </param>
	/// <returns>
	/// The page's composed blocks.
	/// </returns>
	public IReadOnlyList<DocumentBlock> ForPage(
		Func<FieldKind, string, string> pageFieldValue)
	{
		// Each call runs the projection afresh, so a caller that needs one page's blocks more than
		// once should keep the returned list rather than call again.
		return select(pageFieldValue);
	}
	#endregion


	#region IReadOnlyList
	/// <summary>
	/// The story's <c>index</c>-th top-level element in the default view.
	/// </summary>
	/// <param name="index">
	/// 0-based position into the story's element list.
	/// </param>
	/// <returns>
	/// The element at <paramref name="index"/> in the default view.
	/// </returns>
	/// <exception cref="System.ArgumentOutOfRangeException">
	/// <paramref name="index"/> is out of range.
	/// </exception>
	public DocumentBlock this[int index]
	{
		get
		{
			return defaultBlocks[index];
		}
	}


	/// <summary>
	/// The number of top-level elements in the story's default view.
	/// </summary>
	/// <returns>
	/// The count returned by the underlying
	/// <see cref="System.Collections.Generic.IReadOnlyList{T}"/>.
	/// </returns>
	public int Count
	{
		get
		{
			// Counts the default view only; a page's list from ForPage may hold a different number
			// of blocks.
			return defaultBlocks.Count;
		}
	}


	/// <summary>
	/// Iterate the underlying top-level element list in its default
	/// view. Consumers that need per-page block lists
	/// must go through <see cref="ForPage"/> instead.
	/// </summary>
	/// <returns>
	/// An enumerator over the stored elements.
	/// </returns>
	public IEnumerator<DocumentBlock> GetEnumerator()
	{
		// Hands out the default list's own enumerator, so iteration follows that list's order and
		// rules.
		return defaultBlocks.GetEnumerator();
	}


	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
	#endregion
}
