/*
 * Converts Word field markup between several forms: fldSimple elements are rewritten as begin,
 * instruction, separate, result and end runs, and runs holding a fldChar are split so each marker
 * sits alone in a run. GetComplexFields then pairs the marker runs with a stack, yielding inner
 * fields first. Each field is then either removed or wrapped into a DR.complexField element with
 * paragraph-sized children. UnwrapComplexField reverses the wrapping, rebuilding ordinary
 * paragraphs and moving paragraph-mark revisions to where the marks end up. Removal and wrapping
 * both split the marker runs first, because they delete or move whole marker runs.
 */
using System.Text.RegularExpressions;
using Lornetec.Docx.Common.Utilities;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;
using FieldTuple = System.ValueTuple<Lornetec.Xml.XElement, Lornetec.Xml.XElement, Lornetec.Xml.XElement>;

namespace Lornetec.Docx.Compare.Preprocessing
{
	internal static class ComplexFieldTransformer
	{
		static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ComplexFieldTransformer));
		/// <summary>
		/// Arguments that make a field's result depend on pagination; the set ignores case, so
		/// "page" matches too.
		/// </summary>
		static readonly HashSet<string> pageFields = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "PAGE", "PAGEREF" };
		/// <summary>
		/// Matches a bare page reference: PAGEREF in any case, one bookmark name of word
		/// characters, and at most a \h switch. "PAGEREF _Toc12 \h" gives anchor "_Toc12"; adding
		/// "\p" makes the match fail.
		/// </summary>
		static readonly Regex RegexPageReference = new Regex(@"^ *(?i:PAGEREF) +(?<anchor>\w+) *(\\h)? *$");
		/// <summary>
		/// \b stops "TOCX" from matching, while "TOC \o" does match.
		/// </summary>
		static readonly Regex RegexTableOfContents = new Regex(@"^ *TOC\b.*$", RegexOptions.IgnoreCase);
		/// <summary>
		/// Names given as the predicate to the fldChar search in GetComplexFields.
		/// </summary>
		static readonly XName[] WRoot = [DR.complexField, M.r];
		/// <summary>
		/// Only the plain space splits instructions in AreInstructionsSame, so a tab stays inside a
		/// word.
		/// </summary>
		static readonly char[] InstructionSeparators = [' '];

		public static void RemoveComplexFields(DocxDocument document, RemoveOptions options)
		{
			foreach (var part in document.ContentParts) {
				RemoveComplexFields(part, options);
			}
		}

		public static void RemoveComplexFields(DocxPart part, RemoveOptions options)
		{
			// Parts without XML content are left as they are.
			if (part.XRoot == null) {
				return;
			}
			// Simple fields are converted first so they are removed in the same way, and marker
			// runs are split so that removing a marker run deletes only the marker.
			TransformSimpleToComplexTypes(part.XRoot);
			KeepFldCharInSeparateRuns(part);
			// Fields are collected into an array before any removal changes the tree; nested
			// fields come inner first.
			foreach (var cf in GetComplexFields(part.XRoot).ToArray()) {
				RemoveComplexField(cf.Begin, cf.Separate, cf.End.AssertNotNull(), options);
			}
		}

		/// <summary>
		/// Deletes the marker runs and the instruction's instrText elements and keeps the cached
		/// result; the runs that held the instrText elements stay in place.
		/// </summary>
		public static void RemoveComplexField(XElement begin, XElement? sep, XElement end, RemoveOptions options = RemoveOptions.None)
		{
			// With KeepFieldsWithoutCache, a field that has no separate marker has no result, so
			// it is left whole.
			if (options.HasFlag(RemoveOptions.KeepFieldsWithoutCache) && sep == null) {
				return;
			}
			// Materialized because the same instrText elements are first read to build the
			// instruction and then removed.
			var allElements = ChildrenBetween(begin, sep, end).ToList();
			var value = allElements.Select(i => i.Value).StringConcat();
			// With KeepPageDependentFields, fields that use PAGE or PAGEREF keep all their markers
			// and instructions.
			if (options.HasFlag(RemoveOptions.KeepPageDependentFields) && IsPageDependentComplexField(value)) {
				return;
			}
			// For a table of contents, Hyperlink character styles in the result are stripped
			// before the markers are removed.
			if (sep != null && RegexTableOfContents.IsMatch(value)) {
				MergeBackIntoOneParagraph(sep, end);
			}
			allElements.Remove();
			begin.Remove();
			sep?.Remove();
			end.Remove();
		}

		/// <summary>
		/// True when any token that the tokenizer classes as an argument equals PAGE or PAGEREF, in
		/// any case.
		/// </summary>
		static bool IsPageDependentComplexField(string instructionCode)
		{
			return
				InstrTextTokenizer
					.Tokenize(instructionCode)
					.OfType<InstrTextToken.Arg>()
					.Any(arg => pageFields.Contains(arg.Text));
		}

		/// <summary>
		/// Removes every rStyle with value Hyperlink met on the walk from a up to b, excluding b;
		/// the matches are put in an array first, and then removed.
		/// </summary>
		static void MergeBackIntoOneParagraph(XElement a, XElement b)
		{
			(a.DfsWalkAfterSelf().TakeWhile(e => e != b).Where(e => e.Name == W.rStyle && e.Attribute(W.val)?.Value == "Hyperlink")).ToArray().Remove();
		}

		static IEnumerable<XElement> ChildrenBetween(XElement begin, XElement? sep, XElement end)
		{
			// Yields only the instruction part: the instrText elements after begin, up to the
			// separator, or up to end when the field has none.
			return
				begin
					.DfsWalkAfterSelf()
					.TakeWhile(e => e != (sep ?? end))
					.Where(e => e.Name == W.instrText);
		}

		/// <summary>
		/// Counts the children of the instruction and content wrappers and subtracts one. A field
		/// inside one paragraph has one of each and gives 1; instructions in one paragraph and
		/// content over three gives 3.
		/// </summary>
		public static int ParagraphSpan(this IReadOnlyXElement complexField)
		{
			Assert.That(complexField.Name == DR.complexField, "complexField.Name == DR.complexField");
			var instructionParts = complexField.Element(DR.complexFieldInstructions).AssertNotNull().Elements();
			var fieldParts = complexField.Element(DR.complexFieldContent).AssertNotNull().Elements();
			return instructionParts.Count() + fieldParts.Count() - 1;
		}

		public static string GetInstructionText(this IReadOnlyXElement complexField)
		{
			Assert.That(complexField.Name == DR.complexField, "complexField.Name == DR.complexField");
			var elements = complexField.Element(DR.complexFieldInstructions).AssertNotNull().Descendants(W.instrText);
			// The pieces are joined as is and only the whole is trimmed, so spaces between pieces
			// are kept; " PAGEREF " and "x " give "PAGEREF x".
			return string.Join("", elements.Select(instr => instr.Value)).Trim();
		}

		public static bool IsPageReference(IReadOnlyXElement complexField, out string? anchor)
		{
			Assert.That(complexField.Name == DR.complexField, "complexField.Name == DR.complexField");
			// Uses the joined, trimmed instruction text, so a reference split across several
			// instrText runs still matches.
			string instructionCode = GetInstructionText(complexField);
			var match = RegexPageReference.Match(instructionCode);
			if (match.Success) {
				anchor = match.Groups["anchor"].Value;
				return true;
			} else {
				anchor = null;
				return false;
			}
		}

		public static bool IsTableOfContents(this IReadOnlyXElement complexField)
		{
			Assert.That(complexField.Name == DR.complexField, "complexField.Name == DR.complexField");
			string instructionCode = GetInstructionText(complexField);
			return RegexTableOfContents.IsMatch(instructionCode);
		}

		/// <summary>
		/// Holds one field while its markers are being paired; Begin is set at construction, while
		/// Separate and End are filled in later. Each property holds the run that contains the
		/// marker, not the fldChar itself.
		/// </summary>
		class ComplexField
		{
			XElement? separate;
			XElement? end;

			public ComplexField(XElement begin)
			{
				Assert.That(begin.Name == W.r, "fldChar should be inside runs");
				Begin = begin;
			}

			public XElement Begin { get; }

			public XElement? Separate {
				get => separate;
				set {
					Assert.That(value == null || value.Name == W.r, "fldChar should be inside runs");
					separate = value;
				}
			}

			public XElement? End {
				get => end;
				set {
					// Unlike Separate, End cannot be set to null.
					Assert.That(value.AssertNotNull().Name == W.r, "fldChar should be inside runs");
					end = value;
				}
			}

			/// <summary>
			/// Lets WrapComplexFields unpack a field as a tuple in its foreach.
			/// </summary>
			public void Deconstruct(out XElement begin, out XElement? separate, out XElement? end)
			{
				begin = Begin;
				separate = Separate;
				end = End;
			}
		}

		/// <summary>
		/// Begin pushes a new field, separate fills in the field on top, and end closes that field
		/// and pops it. For begin A, begin B, end B, separate A, end A, the method yields B before
		/// A. A separate or end with no open field is logged and skipped, and a field that is never
		/// closed is never yielded.
		/// </summary>
		static IEnumerable<ComplexField> GetComplexFields(XContainer body)
		{
			Stack<ComplexField> complexFieldStates = new Stack<ComplexField>();
			var fldChars = body.Descendants(W.fldChar, e => !e.Name.IsAnyOf(WRoot)).ToArray();
			foreach (var fldChar in fldChars) {
				var fldCharType = fldChar.Attribute(W.fldCharType)!.Value;
				if (fldCharType == FldCharType.Begin) {
					complexFieldStates.Push(new ComplexField((XElement)GetParentIfRun(fldChar.Parent).AssertNotNull()));
				} else if (!complexFieldStates.Any()) {
					Log.Error("Document contains invalid Field triples");
				} else if (fldCharType == FldCharType.Separate) {
					// A second separate for the same field replaces the first.
					complexFieldStates.Peek().Separate = (XElement?)GetParentIfRun(fldChar.Parent);
				} else if (fldCharType == FldCharType.End) {
					complexFieldStates.Peek().End = (XElement?)GetParentIfRun(fldChar.Parent);
					yield return complexFieldStates.Pop();
				} else {
					throw new Lornetec.Utilities.NetStandard.ExceptionHandling.InvalidCaseException(fldCharType);
				}
			}
		}

		/// <summary>
		/// Given the fldChar's parent, returns that parent's own parent when it is a run, and
		/// otherwise the parent itself; a marker held in a child of a run therefore resolves to the
		/// run.
		/// </summary>
		static IReadOnlyXElement? GetParentIfRun(IReadOnlyXElement? inst)
		{
			if (inst?.Parent?.Name == W.r) {
				return inst.Parent;
			}
			return inst;
		}

		/// <summary>
		/// Transforms <see cref="W.fldSimple">simple field</see> into complex field.
		/// </summary>
		public static void TransformSimpleToComplexTypes(DocxDocument document)
		{
			foreach (var part in document.ContentParts.Select(part => part.XRoot).WhereNotNull()) {
				TransformSimpleToComplexTypes(part);
			}
		}

		/// <summary>
		/// Searches for all <see cref="W.fldSimple">simple field</see> from given root element
		/// and transforms all its occurrences into complex fields.
		/// </summary>
		/// <param name="root">The root element.</param>
		public static void TransformSimpleToComplexTypes(XElement root)
		{
			// Reversed so inner fldSimple elements, which follow their ancestors in document
			// order, become runs before an enclosing simple field's children are moved.
			var simpleFields = root.Descendants(W.fldSimple).Reverse().ToArray();
			foreach (var simpleField in simpleFields) {
				var complexRuns = ConvertSimpleFieldToComplexRuns(simpleField);
				// The sequence is materialized before insertion because it yields the simple
				// field's own children; the new runs go in after it, and it is removed afterwards.
				simpleField.AddAfterSelf(complexRuns.ToArray());
				simpleField.Remove();
			}
		}

		/// <summary>
		/// Yields, in this order, a begin run, a run whose instrText holds the w:instr value with
		/// whitespace kept, a separate run, the simple field's child elements as the cached result,
		/// and an end run. A fldSimple with instr " PAGE " and one run "3" becomes five runs. The
		/// separate run is produced even when there are no children.
		/// </summary>
		internal static System.Collections.Generic.IEnumerable<XElement> ConvertSimpleFieldToComplexRuns(XElement simpleField)
		{
			yield return FldCharRun(FldCharType.Begin);

			// Convert fldSimple type into complex - wrap with run and instr text
			var instructionRun = new XElement(W.r,
				new XElement(W.instrText,
					XNames.XML.PreserveWhitespaceAttr(),
					simpleField.Attribute(W.instr)?.Value
				)
			);
			yield return instructionRun;

			// FieldChar separator
			yield return FldCharRun(FldCharType.Separate);

			foreach (var simpleFieldRun in simpleField.Elements()) {
				yield return simpleFieldRun;
			}

			// FieldChar end
			yield return FldCharRun(FldCharType.End);
		}

		internal static XElement FldCharRun(string fldCharType)
		{
			return
				new XElement(W.r,
					new XElement(W.fldChar,
						new XAttribute(W.fldCharType,
							fldCharType)));
		}

		/// <summary>
		/// Builds the same child layout that WrapInComplexField creates: an optional change
		/// attribute, instructions, content, then the begin, separate and end wrappers around the
		/// given tags.
		/// </summary>
		internal static XElement AssembleComplexField(XElement instructions, XElement content, XElement beginTag, XElement separateTag, XElement endTag, XAttribute? changeType = null)
		{
			return new XElement(DR.complexField, changeType, instructions, content,
				new XElement(DR.complexFieldBegin, beginTag),
				new XElement(DR.complexFieldSeparate, separateTag),
				new XElement(DR.complexFieldEnd, endTag));
		}

		public static void WrapComplexFields(DocxDocument document)
		{
			foreach (var docPart in document.ContentParts.ToArray()) {
				KeepFldCharInSeparateRuns(docPart);
				WrapComplexFields(docPart.XRoot.AssertNotNull());
			}
		}

		/// <summary>
		/// Gives each fldChar a run of its own. A run that holds a fldChar and other children is
		/// replaced by one run per child, and each new run gets the rPr when rPr is the first
		/// child. M.r runs, and runs with only one child besides rPr, are left alone. The loop
		/// variable holds the parent run, not the fldChar.
		/// </summary>
		static void KeepFldCharInSeparateRuns(DocxPart part)
		{
			//wrap in own run
			foreach (var fldChar in part.XRoot.AssertNotNull().Descendants(W.fldChar).Select(fldChar => fldChar.Parent).Distinct().ToArray()) {
				XElement? runPr = null;
				// skip rPr if present in shared run
				if (fldChar.Name != M.r) {
					Assert.That(fldChar.Name == W.r, "run.Name == W.r");
					runPr = fldChar.Elements().First().Name == W.rPr ? fldChar.Element(W.rPr) : null;
					var elements = fldChar.Elements().Skip(runPr == null ? 0 : 1).ToList();
					// For example, [rPr, fldChar, instrText] becomes [rPr, fldChar] and [rPr,
					// instrText].
					if (elements.Count != 1) {
						foreach (var child in elements.Select(child => new XElement(W.r, runPr, child))) {
							fldChar.AddBeforeSelf(child);
						}
						fldChar.Remove();
					}
				}
			}
		}

		static void WrapComplexFields(XContainer root)
		{
			// Fields are listed first, inner before outer, and then wrapped one at a time.
			foreach (var (begin, sep, end) in GetComplexFields(root).ToArray()) {
				WrapInComplexField(begin, sep, end.AssertNotNull());
			}
		}

		/// <summary>
		/// Replaces a field's marker runs with a DR.complexField element placed where the begin run
		/// was. The instructions child holds paragraphs built from what lies between begin and
		/// separate, and the content child holds those between separate and end.
		/// </summary>
		static void WrapInComplexField(XElement a, XElement? sep, XElement b)
		{
			// Fields whose markers are neither in one paragraph nor in sibling paragraphs are
			// removed instead, keeping their result.
			if (!ChildrenBetweenWouldComeAfterParagraphMark(a, sep, b)) {
				RemoveComplexField(a, sep, b);
				return;
			}

			var begin = new XElement(DR.complexFieldBegin, a);
			// Built before sep is replaced below, so a field with no separator gets an empty
			// separate wrapper, and UnwrapComplexField reads that back as null.
			var separate = new XElement(DR.complexFieldSeparate, sep);
			var end = new XElement(DR.complexFieldEnd, b);

			// With no separator, the instructions run up to end, and the content range from end to
			// end yields one empty paragraph.
			sep ??= b;


			// Both calls detach the elements they cover, and they need the markers still in the
			// tree because the markers bound the ranges.
			var fieldInstructions = new XElement(DR.complexFieldInstructions, ChildrenBetweenThatWouldComeAfterParagraphMark(a, sep, false).ToArray());
			var fieldContent = new XElement(DR.complexFieldContent, ChildrenBetweenThatWouldComeAfterParagraphMark(sep, b, true).ToArray());

			var complexField = new XElement(DR.complexField, fieldInstructions, fieldContent, begin, separate, end);

			// a stays in place as the anchor for the moves below, so the markers are removed only
			// at the end.
			a.AddBeforeSelf(complexField);
			//nested complex field

			if (a.Parent != b.Parent) {
				//move all nodes after b in its parent to before a
				foreach (var nestedElement in b.Parent!.ChildrenBetweenExclusive(b, null).ToArray()) {
					// Content that follows the end marker in its paragraph moves into the begin
					// paragraph after the field; the end paragraph, left with only the end marker
					// and possibly the separator, is then dropped.
					nestedElement.Remove();
					a.AddBeforeSelf(nestedElement);
				}

				Assert.That(!b.Parent!.Elements().Any(r => !ReferenceEquals(r, b) && !ReferenceEquals(r, sep)), "!end.Parent!.Elements().Any(r => !ReferenceEquals(r, end) && !ReferenceEquals(r, sep))");
				b.Parent!.Remove();
			}

			a.Remove();
			b.Remove();
			if (sep != b) {
				sep.Remove();
			}
		}


		/// <summary>
		/// True when separate and end sit in the begin marker's paragraph, or each sits in that
		/// paragraph or in a sibling of it. Begin in a table-cell paragraph with end in a body
		/// paragraph gives false. A null separate is ignored.
		/// </summary>
		static bool ChildrenBetweenWouldComeAfterParagraphMark(XElement a, XElement? separate, XElement b)
		{
			var parent = a.Parent;
			if (parent == null) {
				return false;
			}
			var ancestorsWithParent = new[] { separate?.Parent, b.Parent }.WhereNotNull().ToList();
			if (ancestorsWithParent.All(p => p == parent)) {
				return true;
			}

			var grandparent = parent.Parent;
			if (grandparent == null) {
				return false;
			}
			return ancestorsWithParent.Select(p => p.Parent).ToList().All(p => p == grandparent);
		}

		/// <summary>
		/// Detaches the elements strictly between start and end and yields them as paragraphs.
		/// Inside one paragraph this gives a single new w:p. Across paragraphs it gives the rest of
		/// start's paragraph as a new w:p, the siblings in between as they are, and the head of
		/// end's paragraph as a new w:p. New paragraphs carry the source w14:paraId as
		/// DR.sourceParaId.
		/// </summary>
		static IEnumerable<XElement> ChildrenBetweenThatWouldComeAfterParagraphMark(XElement start, XElement end, bool addPpr = false)
		{
			// With addPpr, only the first paragraph gets a clone of start's pPr, and numId 0 is
			// set in it so that it shows no list numbering.
			var ppr = addPpr ? start.Parent!.Element(W.pPr)?.Clone() : null;
			ppr?.InsertOrReplaceInWmlOrder(new XElement(W.numPr, new XElement(W.numId, new XAttribute(W.val, "0"))), W.CT_PPr);

			if (start.Parent == end.Parent) {
				var enclosedElements = start.Parent!.ChildrenBetweenExclusive(start, end).ToArray();
				enclosedElements.Remove();
				yield return new XElement(W.p, CreateParaIdAttr(start.Parent), ppr, enclosedElements.ToArray<object>());
				yield break;
			}

			// All three ranges are read before anything is removed; the middle range assumes both
			// paragraphs share a parent, which the check in WrapInComplexField ensures.
			var startElements = start.Parent!.ChildrenBetweenExclusive(start, null).ToArray();
			var elementsBetween = start.Parent!.Parent!.ChildrenBetweenExclusive(start.Parent!, end.Parent!).ToArray();
			var endElements = end.Parent!.ChildrenBetweenExclusive(null, end).ToArray();

			startElements.Remove();
			yield return new XElement(W.p, CreateParaIdAttr(start.Parent), ppr, startElements.Cast<object>());

			elementsBetween.Remove();
			foreach (var elementBetween in elementsBetween) {
				yield return elementBetween;
			}

			endElements.Remove();
			yield return new XElement(W.p, CreateParaIdAttr(end.Parent), endElements.Cast<object>());
		}

		private static XAttribute? CreateParaIdAttr(XElement? element) {
			var id = element?.Attribute(W14.paraId)?.Value;
			return id is null ? null : new XAttribute(DR.sourceParaId, id);
		}

		public static void UnwrapComplexFields(DocxDocument document)
		{
			foreach (var docPart in document.ContentParts.ToArray()) {
				// Within each part, fields are listed before unwrapping, and outer fields come
				// before the fields nested in them.
				UnwrapComplexFields(docPart.XRoot.AssertNotNull());
			}
		}

		static void UnwrapComplexFields(XElement root)
		{
			foreach (var field in root.Descendants(DR.complexField).ToArray()) {
				UnwrapComplexField(field);
			}
		}

		/// <summary>
		/// Turns a DR.complexField back into marker runs inside ordinary paragraphs and returns the
		/// three markers, with separate null when there was none. Given a host [x, field, y], one
		/// instruction paragraph [i] and content [c1], [c2], the result is [x, begin, i, separate,
		/// c1] and [c2, end, y]. Further instruction and content paragraphs are added as whole
		/// paragraphs.
		/// </summary>
		public static FieldTuple UnwrapComplexField(this XElement field)
		{
			// Revisions are moved first, while the wrapper still shows which paragraph each mark
			// came from.
			CorrectParagraphMarkerRevisions(field);

			var begin = field.Element(DR.complexFieldBegin).AssertNotNull().Elements().First();
			var separate = field.Element(DR.complexFieldSeparate).AssertNotNull().Elements().FirstOrDefault();
			var end = field.Element(DR.complexFieldEnd).AssertNotNull().Elements().First();
			begin.Remove();
			separate?.Remove();
			end.Remove();

			var allParagraphs = new List<XElement>{field.Parent!.CloneWithoutChildren()};

			// move the elements preceding the field into the first paragraph
			var elementsBetween = field.Parent.ChildrenBetweenExclusive(null, field).ToArray();
			elementsBetween.Remove();
			allParagraphs.Last().Add(elementsBetween.Cast<object>());

			var instructionParagraphs = field.Element(DR.complexFieldInstructions).AssertNotNull().Elements().ToArray();
			instructionParagraphs.Remove();
			allParagraphs.Last().Add(begin);
			// The first paragraph receives the first instruction paragraph's children, so it takes
			// that paragraph's left and right ids where it has none.
			CopyParagraphSourceIdIfMissing(allParagraphs.Last(), instructionParagraphs.First());

			var firstInstructionElements = instructionParagraphs.First().Elements().ToArray();
			firstInstructionElements.Remove();
			allParagraphs.Last().Add(firstInstructionElements.Cast<object>());

			allParagraphs.AddRange(instructionParagraphs.Skip(1));

			var contentParagraphs = field.Element(DR.complexFieldContent).AssertNotNull().Elements().ToArray();
			contentParagraphs.Remove();

			var elementsBetween2 = field.Parent.ChildrenBetweenExclusive(field, null).ToArray();
			elementsBetween2.Remove();


			// With no separator, the content paragraphs are not added back.
			if (separate == null) {
				allParagraphs.Last().Add(end);
				if (elementsBetween2.Length > 0) {
					// The last paragraph receives the host's trailing content, so it takes the
					// host's ids where it has none.
					CopyParagraphSourceIdIfMissing(allParagraphs.Last(), field.Parent);
				}
				allParagraphs.Last().Add(elementsBetween2.Cast<object>());
				// The rebuilt paragraphs replace the host, and the field element is removed along
				// with it.
				field.Parent.AddBeforeSelf(allParagraphs.ToArray());
				field.Parent.Remove();
				return (begin, separate, end);
			} else {
				allParagraphs.Last().Add(separate);
				if (contentParagraphs.Length > 0) {
					CopyParagraphSourceIdIfMissing(allParagraphs.Last(), contentParagraphs.First());
					// pPr is left out because these children join a paragraph that keeps its own
					// properties.
					var tempElements = contentParagraphs.First().Elements().Where(it => it.Name != W.pPr).ToArray();
					tempElements.Remove();
					allParagraphs.Last().Add(tempElements);
					allParagraphs.AddRange(contentParagraphs.Skip(1));
				}

				allParagraphs.Last().Add(end);

				if (elementsBetween2.Length > 0) {
					CopyParagraphSourceIdIfMissing(allParagraphs.Last(), field.Parent);
				}
				allParagraphs.Last().Add(elementsBetween2.Cast<object>());

				field.Parent.AddBeforeSelf(allParagraphs.ToArray());
				field.Parent.Remove();

				return (begin, separate, end);
			}
		}

		/// <summary>
		/// Copies DR.leftParaId and DR.rightParaId from secondary to primary, one at a time and
		/// only where primary lacks the attribute; existing values are never overwritten.
		/// </summary>
		static void CopyParagraphSourceIdIfMissing(XElement primary, XElement secondary)
		{
			XName[] paragraphSourceIds =
				[
					DR.leftParaId,
					DR.rightParaId,
				];

			foreach (var paraSouceIdAttribute in paragraphSourceIds) {
				if (primary.Attribute(paraSouceIdAttribute) == null) {
					var attribute = secondary.Attribute(paraSouceIdAttribute);
					if (attribute != null) {
						primary.SetAttributeValue(paraSouceIdAttribute, attribute.Value);
					}
				}
			}
		}


		/// <summary>
		/// Moves each paragraph-mark revision (a w:del under pPr, or else a w:ins) so that after
		/// unwrapping it sits on the paragraph that ends with that mark. The host's revision is
		/// held aside. The first instruction paragraph and the first content paragraph lose their
		/// whole pPr, because their children are merged into another paragraph. The last
		/// instruction and content paragraphs lose only their revision.
		/// </summary>
		static void CorrectParagraphMarkerRevisions(XElement field)
		{
			var beginParagraph = field.Parent!;
			var beginParagraphProperties = beginParagraph.Element(W.pPr);
			var beginMarkRevision = beginParagraphProperties?.Element(W.del) ?? beginParagraphProperties?.Element(W.ins);

			beginMarkRevision?.Remove();

			var separateParagraph = field.Element(DR.complexFieldInstructions).AssertNotNull().Elements().First();
			var separateParagraphParagraphProperties = separateParagraph.Element(W.pPr);
			// The revision is read from this pPr after it is detached, and then removed from it.
			separateParagraphParagraphProperties?.Remove();

			var separateMarkRevision = separateParagraphParagraphProperties?.Element(W.del) ?? separateParagraphParagraphProperties?.Element(W.ins);
			separateMarkRevision?.Remove();

			var endParagraph = field.Element(DR.complexFieldInstructions).AssertNotNull().Elements().Last();
			var endParagraphProperties = endParagraph.Element(W.pPr);
			// With a single instruction paragraph, its pPr is already gone, so nothing is found
			// here.
			var endMarkRevision = endParagraphProperties?.Element(W.del) ?? endParagraphProperties?.Element(W.ins);
			endMarkRevision?.Remove();

			var contentFirstParagraphProperties = field.Element(DR.complexFieldContent).AssertNotNull().Elements().FirstOrDefault()?.Element(W.pPr);
			contentFirstParagraphProperties?.Remove();

			var contentFirstMarkRevision = contentFirstParagraphProperties?.Element(W.del) ?? contentFirstParagraphProperties?.Element(W.ins);
			contentFirstMarkRevision?.Remove();

			var contentLastparagraph = field.Element(DR.complexFieldContent).AssertNotNull().Elements().LastOrDefault();
			var contentLastParagraphProperties = contentLastparagraph?.Element(W.pPr);
			var contentLastMarkRevision = contentLastParagraphProperties?.Element(W.del) ?? contentLastParagraphProperties?.Element(W.ins);
			contentLastMarkRevision?.Remove();

			// The first instruction paragraph's children join the host's first paragraph, so its
			// revision goes onto the host's pPr, which is created in schema order when absent.
			if (separateMarkRevision != null) {
				beginParagraphProperties = beginParagraph.GetOrCreateElementInWmlOrder(W.pPr, W.CT_P);
				beginParagraphProperties.InsertInWmlOrder(separateMarkRevision, W.CT_PPr);
			}

			// The first content paragraph's children join the paragraph that ends the
			// instructions, so its revision moves there.
			if (contentFirstMarkRevision != null) {
				endParagraphProperties = endParagraph.GetOrCreateElementInWmlOrder(W.pPr, W.CT_P);
				endParagraphProperties.InsertInWmlOrder(contentFirstMarkRevision, W.CT_PPr);
			}


			// The host paragraph's own marker goes to the last content paragraph, or, when there is
			// a single content paragraph, to the last instruction paragraph (the host itself when
			// that is also the first, whose children join the host); if the field has no content
			// paragraphs it is dropped.
			if (beginMarkRevision != null && field.Element(DR.complexFieldContent).AssertNotNull().Elements().Count() == 1) {
				var beginMarkRevisionParagraph = ReferenceEquals(endParagraph, separateParagraph) ? beginParagraph : endParagraph;
				beginMarkRevisionParagraph.GetOrCreateElementInWmlOrder(W.pPr, W.CT_P).InsertInWmlOrder(beginMarkRevision, W.CT_PPr);
			} else if (beginMarkRevision != null) {
				if (contentLastParagraphProperties == null) {
					contentLastParagraphProperties = contentLastparagraph?.GetOrCreateElementInWmlOrder(W.pPr, W.CT_P);
				}
				contentLastParagraphProperties?.InsertInWmlOrder(beginMarkRevision, W.CT_PPr);
			}
		}

		public static void UnnestNestedDuplicateFields(DocxDocument document)
		{
			foreach (var part in document.ContentParts) {
				UnnestNestedDuplicateFields(part);
			}
		}

		static void UnnestNestedDuplicateFields(DocxPart part)
		{
			// must sort in reverse order to fix nested complex fields from inside out
			foreach (var outerComplexFieldElement in part.XRoot.AssertNotNull().Descendants(DR.complexField).Reverse().ToArray()) {
				var outerComplexField = outerComplexFieldElement;
				// Only a field with one instruction and one content paragraph is tested, and its
				// content must hold nothing but another complex field beside pPr.
				if (ParagraphSpan(outerComplexField) == 1) {
					var contentParagraph = outerComplexField.Element(DR.complexFieldContent).AssertNotNull().Element(W.p);
					if (contentParagraph.Elements().Count(e => e.Name != W.pPr) == 1) {
						var innerComplexField = contentParagraph.Elements().Single(e => e.Name != W.pPr);
						if (innerComplexField.Name == DR.complexField && AreInstructionsSame(outerComplexField, innerComplexField)) {
							// The outer field's own markers and instructions are dropped together
							// with it.
							outerComplexField.ReplaceWith(innerComplexField);
						}
					}
				}
			}
		}

		static bool AreInstructionsSame(IReadOnlyXElement a, IReadOnlyXElement b)
		{
			// Instructions are compared word by word, ignoring repeated spaces, after the pieces
			// are joined.
			var aCodeSegments = GetInstructionText(a).Split(InstructionSeparators, StringSplitOptions.RemoveEmptyEntries);
			var bCodeSegments = GetInstructionText(b).Split(InstructionSeparators, StringSplitOptions.RemoveEmptyEntries);
			// Words compare with case, so "page" and "PAGE" differ, while "PAGE  \* X" equals "
			// PAGE \* X".
			return aCodeSegments.SequenceEqual(bCodeSegments);
		}
	}
}
