/*
 * Finds which named resources a content stream uses, following them into form XObjects, patterns,
 * soft-mask groups and Type3 glyph procs. A name that a nested stream cannot resolve in its own
 * /Resources is retried in the enclosing dictionary, and names still missing at the top go to the
 * caller's fallback set. With pruneForms set, each nested /Resources is cut down to the names it
 * uses.
 */
using Lornetec.PDF.Qpdf;

namespace Lornetec.Bind.Pdf {

internal sealed class ResourceUse {
	public static readonly string[] Categories =
		["/XObject", "/Font", "/Pattern", "/Shading", "/ExtGState", "/Properties"];

	private QPdfDoc _doc;
	private bool _pruneForms;
	private readonly HashSet<QPdfObjectId> _pruned = new();
	private int _depth;

	public ResourceUse(QPdfDoc doc, bool pruneForms) {
		_doc = doc;
		_pruneForms = pruneForms;
	}

	public HashSet<QPdfObjectId> ImageGlyphProcs { get; } = new();

	public Dictionary<string, HashSet<string>> Use(QPdfDict? resources, IEnumerable<(string, string)> names,
		HashSet<(string, string)> fallback) {
		// Counts Use calls nested through Scan and Type3 fonts; past 32 levels it throws, which
		// also stops a form that refers to itself.
		if (++_depth > 32)
			throw new InvalidOperationException("resources nested too deep");
		try {
			var used = Categories.ToDictionary(c => c, _ => new HashSet<string>());
			var queue = new Queue<(string, string)>(names);
			while (queue.TryDequeue(out var name)) {
				var value = resources?.GetValueOrDefault<QPdfDict>(name.Item1)?.GetValueOrDefault<QPdfObject>(name.Item2);
				// A missing resources dictionary sends every name to fallback.
				if (value is null)
					fallback.Add(name);
				else if (used[name.Item1].Add(name.Item2)) {
					var nested = new HashSet<(string, string)>();
					Follow(name.Item1, value, nested);
					// Names that the nested stream could not resolve are looked up in this same
					// dictionary, as inherited resources.
					foreach (var n in nested)
						queue.Enqueue(n);
				}
			}
			return used;
		} finally {
			_depth--;
		}
	}

	public QPdfDict Copy(QPdfDict resources, Dictionary<string, HashSet<string>> used) {
		var copy = _doc.CreateDict();
		foreach (var key in resources.GetKeys()) {
			// Keys not tracked in used, or whose value is not a dictionary, such as /ProcSet, are
			// carried over unchanged.
			if (!used.TryGetValue(key, out var names) || resources.GetValueOrDefault<QPdfDict>(key) is not { } category) {
				copy.ReplaceKey(key, resources.GetKey(key));
				continue;
			}
			var kept = _doc.CreateDict();
			foreach (var name in names.Where(category.HasKey))
				kept.ReplaceKey(name, category.GetKey(name));
			copy.ReplaceKey(key, kept);
		}
		return copy;
	}

	public static IEnumerable<(string, string)> Names(IReadOnlyList<ContentOp> ops) {
		foreach (var op in ops) {
			var (category, index) = op.Name switch {
				"Tf" => ("/Font", 0),
				"Do" => ("/XObject", 0),
				"sh" => ("/Shading", 0),
				"gs" => ("/ExtGState", 0),
				"scn" or "SCN" => ("/Pattern", op.Operands.Count - 1),
				"DP" or "BDC" => ("/Properties", 1),
				_ => ("", -1),
			};
			// Only name operands count: Tf uses its first operand, scn its last and BDC its
			// second, so an operator whose operand at that position is a number yields nothing.
			if (index >= 0 && index < op.Operands.Count && op.Operands[index].Kind == OperandKind.Name)
				yield return (category, op.Operands[index].Text);
		}
	}

	private void Follow(string category, QPdfObject value, HashSet<(string, string)> fallback) {
		switch (category) {
		case "/XObject":
			// Only form XObjects are scanned; image XObjects stop here.
			if (value is QPdfStream form && form.GetDict().GetValueOrDefault<QPdfName>("/Subtype")?.Value == "/Form")
				Scan(form, fallback);
			break;
		case "/Pattern":
			if (value is QPdfStream pattern)
				Scan(pattern, fallback);
			break;
		case "/ExtGState":
			if (value is QPdfDict state &&
			    state.GetValueOrDefault<QPdfDict>("/SMask")?.GetValueOrDefault<QPdfStream>("/G") is { } group)
				Scan(group, fallback);
			break;
		case "/Font":
			if (value is QPdfDict font && font.GetValueOrDefault<QPdfName>("/Subtype")?.Value == "/Type3") {
				var resources = font.GetValueOrDefault<QPdfDict>("/Resources");
				var procs = font.GetValueOrDefault<QPdfDict>("/CharProcs");
				IEnumerable<QPdfStream> streams = procs is null
					? []
					: procs.GetKeys().Select(procs.GetKey).OfType<QPdfStream>();
				foreach (var proc in streams) {
					var ops = ContentLexer.Parse(proc.GetData());
					// Procs that use Do or start an inline image are recorded in ImageGlyphProcs.
					if (ops.Any(o => o.Name is "Do" or "BI"))
						ImageGlyphProcs.Add(proc.GetId());
					Use(resources, Names(ops), fallback);
				}
			}
			break;
		}
	}

	private void Scan(QPdfStream stream, HashSet<(string, string)> fallback) {
		var resources = stream.GetDict().GetValueOrDefault<QPdfDict>("/Resources");
		var used = Use(resources, Names(ContentLexer.Parse(stream.GetData())), fallback);
		// _pruned makes sure that a stream shared by several parents has its /Resources replaced
		// only once.
		if (_pruneForms && resources is not null && _pruned.Add(stream.GetId()))
			stream.GetDict().ReplaceKey("/Resources", Copy(resources, used));
	}
}
}
