using Lornetec.Bind.Text;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;

namespace Lornetec.Bind.Pdf;

// The catch-all sweep: removes redact and attachment annotations, annotations on hidden layers,
// XFA, JavaScript, embedded files, /Thumb, /PieceInfo and metadata, as the cleaning plan asks.
internal static class DocumentCleaner
{
	public static IReadOnlyList<RemovedItem> Clean(QPdfDoc doc, CleaningPlan plan)
	{
		OptionalContent oc = new(doc);

		// Annotations first: redact annotations always go, attachments and off-layer annotations
		// only when the plan asks for it.
		List<RemovedItem> items = [];
		items.AddRange(Annotations.Remove(doc, doc.EnumeratePages()
			.SelectMany(p => p.Annots?.Items.OfType<QPdfDict>() ?? [])
			.Where(a => a.GetValueOrDefault<QPdfName>("/Subtype")?.Value switch {
				"/Redact" => true,
				"/FileAttachment" => plan.EmbeddedFiles,
				_ when plan.OffLayers => oc.IsOff(a.GetValueOrDefault<QPdfObject>("/OC"), 0),
				_ => false,
			})
			.ToList()));

		// /NeedsRendering goes with /XFA, so the reader does not try to rebuild the form.
		QPdfDict? acroForm = doc.Root.GetValueOrDefault<QPdfDict>("/AcroForm");
		if (acroForm is not null && acroForm.HasKey("/XFA"))
		{
			acroForm.RemoveKey("/XFA");
			doc.Root.RemoveKey("/NeedsRendering");
			items.Add(new RemovedItem(0, RemovedKind.Xfa, ""));
		}

		// After annotations, so flattening never paints over an annotation that was being removed
		// anyway.
		if (plan.Flatten)
		{
			AnnotationFlattener.Flatten(doc);
		}

		items.AddRange(Sweep(doc, plan));

		if (plan.Metadata)
		{
			if (doc.Trailer.HasKey("/Info"))
			{
				doc.Trailer.RemoveKey("/Info");
				items.Add(new RemovedItem(0, RemovedKind.Metadata, "/Info"));
			}
			if (doc.Root.HasKey("/Metadata"))
			{
				doc.Root.RemoveKey("/Metadata");
				items.Add(new RemovedItem(0, RemovedKind.Metadata, "XMP"));
			}
		}

		return items;
	}

	// One depth-first pass over every object reachable from the trailer; indirect objects are
	// visited only once.
	private static List<RemovedItem> Sweep(QPdfDoc doc, CleaningPlan plan)
	{
		List<RemovedItem> items = [];

		// Maps each page object's id to its 1-based page number, e.g. the third page to 3.
		var pageIndexById = doc.EnumeratePages()
			.Select((p, i) => (Id: p.GetHandle()!.GetId(), PageNumber: i + 1))
			.ToDictionary(x => x.Id, x => x.PageNumber);
		QPdfObjectId rootId = doc.Root.GetId();

		QPdfDict? names = doc.Root.GetValueOrDefault<QPdfDict>("/Names");
		if (names is not null)
		{
			// Removed before the walk, so these name trees are reported once here and never
			// traversed.
			if (plan.JavaScript && names.HasKey("/JavaScript"))
			{
				names.RemoveKey("/JavaScript");
				items.Add(new RemovedItem(0, RemovedKind.JavaScript, "/Names /JavaScript"));
			}
			if (plan.EmbeddedFiles && names.HasKey("/EmbeddedFiles"))
			{
				names.RemoveKey("/EmbeddedFiles");
				items.Add(new RemovedItem(0, RemovedKind.EmbeddedFile, "/Names /EmbeddedFiles"));
			}
		}

		HashSet<QPdfObjectId> visited = [];
		Stack<QPdfObject> stack = new([doc.Trailer]);

		while (stack.Count > 0)
		{
			QPdfObject obj = stack.Pop();
			// Only indirect objects carry an id, so cycles such as /Parent links are cut here
			// while direct objects are always walked.
			if (obj.IsIndirect() && !visited.Add(obj.GetId()))
			{
				continue;
			}

			QPdfDict? dict = obj switch {
				QPdfStream stream => stream.GetDict(),
				QPdfDict d => d,
				_ => null,
			};

			if (dict is not null)
			{
				// Page dictionaries get their 1-based number; every other object, including a
				// page's annotations and resources, reports page 0.
				int pageNumber = obj.IsIndirect() ? pageIndexById.GetValueOrDefault(obj.GetId()) : 0;
				// Root /Metadata is left to the plan.Metadata step, which reports it as "XMP".
				// /Metadata elsewhere, /Thumb and /PieceInfo go on every run.
				bool isRoot = obj.IsIndirect() && obj.GetId() == rootId;

				foreach (string key in dict.GetKeys())
				{
					RemovedKind? kind = ClassifyKey(dict, key, plan, isRoot);

					if (kind is not null)
					{
						dict.RemoveKey(key);
						items.Add(new RemovedItem(pageNumber, kind.Value, key));
						continue;
					}

					// Only kept values are walked; nothing beneath a removed key is reported.
					stack.Push(dict.GetKey(key)!);
				}
			}
			else if (obj is QPdfArray array)
			{
				// Walks backwards so that RemoveAt never shifts an element that is still to be
				// visited.
				for (int i = array.Length - 1; i >= 0; i--)
				{
					if (plan.JavaScript && IsJavaScriptAction(array[i]))
					{
						array.RemoveAt(i);
						items.Add(new RemovedItem(0, RemovedKind.JavaScript, "action"));
						continue;
					}

					stack.Push(array[i]);
				}
			}
		}

		return items;
	}

	private static RemovedKind? ClassifyKey(QPdfDict dict, string key, CleaningPlan plan, bool isRoot) => key switch {
		"/Thumb" => RemovedKind.Thumbnail,
		"/PieceInfo" => RemovedKind.PieceInfo,
		"/Metadata" when !isRoot => RemovedKind.Metadata,
		"/EF" when plan.EmbeddedFiles => RemovedKind.EmbeddedFile,
		"/JS" when plan.JavaScript => RemovedKind.JavaScript,
		_ when plan.JavaScript && IsJavaScriptAction(dict.GetKey(key)) => RemovedKind.JavaScript,
		_ => null,
	};

	private static bool IsJavaScriptAction(QPdfObject? obj) =>
		obj is QPdfDict d && d.GetValueOrDefault<QPdfName>("/S")?.Value == "/JavaScript";
}
