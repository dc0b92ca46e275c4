using UglyToad.PdfPig.Graphics;

namespace Lornetec.Bind.Pdf;

/// <summary>A pass's edits against one page's content operator sequence,
/// checked against the frame's operators and queued on the writer
/// together.</summary>
internal sealed class ContentEdits(IReadOnlyList<ContentOp> ops)
{
	/// <summary>
	/// Keyed by the range's first op, and iterated in ascending order. Add throws if two edits
	/// start at the same op.
	/// </summary>
	private readonly SortedDictionary<int, (int Last, string With)> reasons = new();
	private readonly List<int> namedText = [];

	public bool Any => reasons.Count > 0;

	/// <summary>
	/// first and last are inclusive indices into ops.
	/// </summary>
	public void Replace(int first, int last, string @with) => reasons.Add(first, (last, @with));

	public void Remove(int first, int last) => Replace(first, last, "");

	/// <summary>Mark the Tj/TJ op a queued replace read text from.</summary>
	public void ClaimNamedText(int op) => namedText.Add(op);

	/// <summary>Whether another pass already queued an edit at the op. The op's
	/// position in the frame counts an inline image as three operators.</summary>
	public static bool QueuedByAnother(PageEdits edits, IReadOnlyList<ContentOp> ops, int op) =>
		edits.Writer.IsQueued(edits.Map.Root, ops.Take(op).Sum(o => o.Name == "BI" ? 3 : 1));

	/// <summary>Queue the edits on the writer. Returns a refusal reason when
	/// the lexed operators differ from the frame's, before anything is
	/// written.</summary>
	public string? Queue(PageEdits edits)
	{
		var root = edits.Map.Root;
		// Index of each op's first and last operator in the frame's operator stream.
		var first = new int[ops.Count];
		var last = new int[ops.Count];
		var stream = new List<string>();
		for (int i = 0; i < ops.Count; i++)
		{
			first[i] = stream.Count;
			// The frame lists an inline image as three operators, BI, ID and EI.
			stream.AddRange(ops[i].Name == "BI" ? ["BI", "ID", "EI"] : [ops[i].Name]);
			last[i] = stream.Count - 1;
		}
		// Any mismatch means the indices would point at the wrong operators, so nothing is queued.
		if (!stream.SequenceEqual(root.Ops.Select(o => o.Operator)))
		{
			return "operatorSequenceDiffers";
		}

		foreach (var (op, (end, draw)) in reasons)
		{
			// The replacement goes on the range's first operator; the rest of
			// the range is emptied.
			edits.Writer.Replace(root, first[op], draw);
			// This runs through last[end], so an inline image ending the range has its ID and EI
			// emptied too.
			for (int j = first[op] + 1; j <= last[end]; j++)
			{
				edits.Writer.Replace(root, j, "");
			}
		}
		foreach (int op in namedText)
		{
			// Claims are recorded with frame indices, not op indices.
			edits.ClaimNamedText(root, first[op]);
		}

		return null;
	}
}
