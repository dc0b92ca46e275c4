using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Lornetec.PDF.Qpdf.Models;

/// <summary>
/// Provides a mechanism to manipulate an open, indexed outlines structure for a PDF file.
/// </summary>
public sealed class QPdfOutlines
{
	/// <summary>
	/// Never null; every access to the document root and object context goes through it.
	/// </summary>
	private readonly QPdfDoc _doc;

	/// <summary>
	/// Null until first loaded. QPdfOutlinesState.Null means the document has no outline root.
	/// </summary>
	private QPdfOutlinesState _state;

	internal QPdfOutlines(QPdfDoc doc)
	{
		_doc = doc;
	}

	/// <summary>
	/// Clears all outlines information from the document.
	/// </summary>
	public void ClearAll()
	{
		var root = _doc.Root;
		// Removes the key if the cached state holds a root or the document holds one, so a state
		// never loaded still clears the file.
		if (_state?.OutlineRoot is not null || root.HasKey("/Outlines"))
			root.RemoveKey("/Outlines");
		// Uses the empty state rather than null so Count returns 0 without reloading.
		_state = QPdfOutlinesState.Null;
	}

	/// <summary>
	/// Gets the number of outlines in the document.
	/// </summary>
	public int Count => (_state ??= QPdfOutlinesState.Load(_doc)).Count;

	/// <summary>
	/// Sets the PDF document to show its outlines when it is opened.
	/// </summary>
	public void SetOpenByDefault() =>
		_doc.Root.ReplaceKey("/PageMode", _ctx.CreateName("/UseOutlines"));

	/// <summary>
	/// Adds an outline into the PDF file.
	/// </summary>
	/// <param name="pageIndex">The zero-based page index to add the outline to.</param>
	/// <param name="left">The location of the left coordinate of the outline.</param>
	/// <param name="top">The location of the top coordinate of the outline.</param>
	/// <param name="title">Text to show in the outlines.</param>
	public void Add(int pageIndex, double left, double top, string title)
	{
		var pages = _doc.EnumeratePages().ToList();
		if (pageIndex < 0 || pageIndex >= pages.Count)
			throw new ArgumentOutOfRangeException(nameof(pageIndex));

		// Runs only after the index check, so a bad index never adds an /Outlines dictionary.
		var (root, last, count) = GetOrCreateOutlinesState();

		var page = pages[pageIndex];
		var dest = _ctx.CreateArray();
		dest.Add(page.GetHandle());
		dest.Add(_ctx.CreateName("/XYZ"));
		dest.Add(_ctx.CreateReal(left));
		dest.Add(_ctx.CreateReal(top));
		// The null zoom slot in an /XYZ destination keeps the viewer's current zoom.
		dest.Add(_ctx.Null());

		var item = _ctx.CreateDict(indirect: true);
		item.ReplaceKey("/Title", title);
		item.ReplaceKey("/Parent", root);
		item.ReplaceKey("/Dest", dest);

		// The first item becomes /First. Later items link after the cached last item through /Prev
		// and /Next.
		if (count == 0)
			root.ReplaceKey("/First", item);
		else
		{
			item.ReplaceKey("/Prev", last);
			last.ReplaceKey("/Next", item);
		}
		root?.ReplaceKey("/Last", item);

		// Makes the new item the last one. For example, a count of 2 becomes 3.
		_state = new(root, item, ++count);
		// /Count is rewritten on every add and counts top-level items only.
		_state.OutlineRoot.ReplaceKey("/Count", _ctx.CreateInteger(_state.Count));
	}

	private QPdfContext _ctx => _doc.Context;

	private QPdfOutlinesState GetOrCreateOutlinesState()
	{
		_state ??= QPdfOutlinesState.Load(_doc);
		if (_state.OutlineRoot is not null)
			return _state;

		var root = _ctx.CreateDict(indirect: true);
		var key = _ctx.CreateName("/Outlines");
		root.ReplaceKey("/Type", key);
		_doc.Root.ReplaceKey("/Outlines", root);
		return _state = new(root, null, 0);
	}

	private record QPdfOutlinesState(QPdfDict OutlineRoot, QPdfDict LastItem, int Count)
	{
		public static QPdfOutlinesState Null => new(null, null, 0);

		public static QPdfOutlinesState Load(QPdfDoc doc)
		{
			if (!doc.Root.TryGetValue<QPdfDict>("/Outlines", out var outlines))
				return Null;

			var (last, count) = GetLastItem(outlines);
			return new(outlines, last, count);
		}

		/// <summary>
		/// Follows /First and then /Next. A chain of three items returns the third item and 3. A
		/// missing /First returns null and 0.
		/// </summary>
		private static (QPdfDict last, int count) GetLastItem(QPdfDict outlines)
		{
			QPdfDict last = null;
			var n = 0;
			if (!outlines.TryGetValue<QPdfDict>("/First", out var item))
				return (last, n);

			while (true)
			{
				n++;
				last = item;
				if (!item.TryGetValue<QPdfDict>("/Next", out var next))
					break;
				item = next;
			}

			return (last, n);
		}
	}
}
