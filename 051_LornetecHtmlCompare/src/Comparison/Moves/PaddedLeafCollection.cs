/*
 * Walks an HTML tree and copies deleted and inserted runs into two separate atom sequences,
 * recording the span of atoms each run produced. Each sequence has its own padding atom. It adds
 * one padding atom at block-container boundaries, and a block of 50 whenever the change type moves
 * away from that sequence's type, so separate blocks and edits stay apart in the string AsString
 * builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Html.Compare.Comparison.RunContent;
using Lornetec.Html.Compare.Utils;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Compare.Comparison.Moves;

internal sealed record PaddedLeafCollection(
	List<IAtom> Atoms,
	List<LeafElement> Leaves,
	PaddingAtom Padding)
{
	public string AsString()
	{
		return Atoms.ToComparisonString();
	}
}

internal class LeafCollectionBuilder
{

	private readonly AtomConverter _converter;
	private readonly PaddedLeafCollection _deletedLeaves;
	private readonly PaddedLeafCollection _insertedLeaves;

	private ChangeType _lastChangeType;

	private LeafCollectionBuilder(UniqueCharacterManager charManager)
	{
		_converter = new AtomConverter(charManager);
		_deletedLeaves = new PaddedLeafCollection(new List<IAtom>(), new List<LeafElement>(), new PaddingAtom(charManager.GetSpecialCharacterFor((typeof(PaddedLeafCollection), ChangeType.Deleted))));
		_insertedLeaves = new PaddedLeafCollection(new List<IAtom>(), new List<LeafElement>(), new PaddingAtom(charManager.GetSpecialCharacterFor((typeof(PaddedLeafCollection), ChangeType.Inserted))));
		_lastChangeType = default;
	}

	public static (PaddedLeafCollection Deleted, PaddedLeafCollection Inserted)
		 Collect(UniqueCharacterManager manager, HtmlElement? root)
	{
		var collector = new LeafCollectionBuilder(manager);
		// A null root matches no case in Travel, so both collections come back empty.
		collector.Travel(root!);

		return (collector._deletedLeaves, collector._insertedLeaves);
	}

	private void Add(PaddedLeafCollection collection, IRunContent content)
	{
		// Example: with 7 atoms present and 3 new ones from the converter, the leaf gets span
		// start 7, length 3.
		var start = collection.Atoms.Count;
		collection.Atoms.AddRange(_converter.ToAtoms(content));
		var atomSpan = new AtomSpan(start, collection.Atoms.Count - start);

		collection.Leaves.Add(new LeafElement(atomSpan, content));
	}

	private static void AddBoundaryPadding(PaddedLeafCollection paddedLeaves)
	{
		// Skips empty sequences and ones already ending in padding, so back-to-back boundaries add
		// a single separator.
		if (paddedLeaves.Atoms.Count > 0 && paddedLeaves.Atoms.Last() is not PaddingAtom)
		{
			paddedLeaves.Atoms.Add(paddedLeaves.Padding);
		}
	}

	private void AddBoundaryPadding()
	{
		AddBoundaryPadding(_insertedLeaves);
		AddBoundaryPadding(_deletedLeaves);
	}

	private void AddPadding(ChangeType changeType)
	{
		// Example: Deleted, Deleted, then Inserted pads the deleted sequence with 50 atoms once; a
		// further Inserted run adds nothing. Leaving any other type only updates the tracked type.
		if (changeType == _lastChangeType)
		{
			return;
		}

		switch (_lastChangeType)
		{
			case ChangeType.Deleted:
				_deletedLeaves.Atoms.AddRange(Enumerable.Repeat(_deletedLeaves.Padding, 50));
				break;
			case ChangeType.Inserted:
				_insertedLeaves.Atoms.AddRange(Enumerable.Repeat(_insertedLeaves.Padding, 50));
				break;
		}

		_lastChangeType = changeType;
	}

	private void Travel(HtmlElement element)
	{
		switch (element)
		{
			case HtmlTextElement htmlTextElement:
				Travel((IRunContent)htmlTextElement);
				return;
			case IIndivisibleRunContent content:
				Travel(content);
				return;
			// Block containers take the overload that adds boundary padding; other containers are
			// descended into without it.
			case IBlockContent { } blockContent when blockContent is HtmlContainer container:
				Travel(container);
				return;
			case HtmlContainer container:
				container.Elements().ForEach(Travel);
				return;
			default:
				return;
		}
	}

	private void Travel(IRunContent content)
	{
		AddPadding(content.ChangeType);

		// Runs of other change types only update the tracked type and add no atoms or leaves.
		switch (content.ChangeType)
		{
			case ChangeType.Deleted:
				Add(_deletedLeaves, content);
				break;
			case ChangeType.Inserted:
				Add(_insertedLeaves, content);
				break;
		}
	}

	private void Travel(HtmlContainer container)
	{
		AddBoundaryPadding();

		// Need to handle only block containers

		container.Elements().ForEach(Travel);

		AddBoundaryPadding();
	}
}
