using Lornetec.Docx.Schema;
using Lornetec.Xml;



#nullable enable



namespace Lornetec.Docx.RedlineSideBySide;



/// <summary>

/// Turns one paragraph into the atom sequence that input slices are cut from.

/// </summary>

/// <remarks>

/// <para>

/// The character contract is the revisions tool's — every atom casts to exactly one char and

/// each object renders as U+FFFC, so atom boundaries and character boundaries coincide and a

/// projected span's <see cref="ProjectedSpan.Text" /> is <c>proj.Text[span.Start..span.End]</c>.

/// </para>

/// <para>

/// Each atom's <see cref="Atom.Element" /> is the OOXML element it was born from — the handle the span

/// carries so the emitter can clone the exact element for copy and constructors.

/// </para>

/// </remarks>

internal static class ParagraphAtoms

{

	/// <summary>U+FFFC, the revisions tool's OBJECT_CHAR — every object renders as exactly one of these.</summary>

	public const char ObjectChar = '\uFFFC';



	/// <summary>Elements that contribute no text and are not walked into.</summary>

	private static readonly HashSet<XName> UnwantedTextTags = new XName[]

	{

		XNames.W.pPr, XNames.W.rPr, XNames.W.p, XNames.W.instrText, XNames.W.delInstrText, XNames.W.sdtPr,

	}.ToHashSet();



	/// <summary>Elements that render as a single object character.</summary>

	private static readonly HashSet<XName> ObjectTags = new XName[]

	{

		XNames.W.drawing, XNames.W.pict, XNames.W.@object, XNames.W.sym, XNames.MC.AlternateContent,

		XNames.W.footnoteReference, XNames.W.endnoteReference, XNames.W.footnoteRef, XNames.W.endnoteRef,

	}.ToHashSet();



	/// <summary>

	/// The atom sequence for a paragraph, in document order, recursing only through the containers the

	/// upstream's <c>_UNWANTED_TEXT_TAGS</c>/<c>_OBJECTRY_TAGS</c> walk does not skip.

	/// </summary>

	public static List<Atom> Read(XElement paragraph)

	{

		List<Atom> atoms = [];

		foreach (XElement child in paragraph.Elements())

		{

			// Top-level children start as Match, and only revision containers change that kind for
			// their contents.
			Append(child, SpanKind.Match, atoms);

		}



		return atoms;

	}



	/// <summary>

	/// The paragraph's concrete characters as one string — the same atoms the slice cutter reads, so

	/// <c>Text(p)[Slice(span) of p]</c> is the span's text.

	/// </summary>

	public static string Text(XElement paragraph) => new string([.. Read(paragraph).Select(a => a.Value)]);



	/// <summary>Whether a span of this kind shows on the given side: inserts are hidden on the old side, deletes on the new side.</summary>

	public static bool IsVisibleOn(this SpanKind kind, Side side) => side == Side.Left

		? kind is not (SpanKind.Insert or SpanKind.MoveTo)

		: kind is not (SpanKind.Delete or SpanKind.MoveFrom);



	/// <summary>

	/// The body paragraphs that render as Word paragraph blocks.

	/// Paragraphs that live in the fallback subtree of an <c>mc:AlternateContent</c> are excluded,

	/// because only the Choice content is rendered.

	/// </summary>

	public static IEnumerable<XElement> RenderedParagraphs(XElement root) =>

		root.Descendants(XNames.W.p).Where(p => !IsInFallback(p));



	/// <summary>Whether the paragraph is contained within an <c>mc:Fallback</c> element, at any depth.</summary>

	public static bool IsInFallback(XElement paragraph) =>

		paragraph.Ancestors(XNames.MC.Fallback).Any();



	/// <summary>

	/// Each <c>mc:AlternateContent</c> inside <paramref name="root" /> whose Choice and Fallback carry the same

	/// number of paragraphs, as each Fallback paragraph paired with its Choice paragraph. Only pairs whose

	/// paragraphs match text-wise are yielded.

	/// </summary>

	public static IEnumerable<(XElement Fallback, XElement Choice)> FallbackToChoice(XElement root)

	{

		foreach (XElement alt in root.Descendants(XNames.MC.AlternateContent))

		{

			XElement[] choices = PInAlternate(alt, XNames.MC.Choice);

			XElement[] fallbacks = PInAlternate(alt, XNames.MC.Fallback);

			// When Choice and Fallback hold different numbers of paragraphs, a positional pairing
			// would be meaningless, so that AlternateContent is skipped entirely.
			if (choices.Length != fallbacks.Length)

			{

				continue;

			}



			for (int i = 0; i < choices.Length; i++)

			{

				// Pairs go by position and are yielded only if their atom text is equal; a
				// mismatch drops just that pair while later pairs are still checked.
				if (Text(fallbacks[i]) == Text(choices[i]))

				{

					yield return (fallbacks[i], choices[i]);

				}

			}

		}

	}



	/// <summary>

	/// The paragraphs carried directly by an <c>mc:AlternateContent</c>'s Choice or Fallback —

	/// those whose nearest <c>mc:AlternateContent</c> ancestor is this one.

	/// </summary>

	private static XElement[] PInAlternate(XElement alternate, XName branch) =>

		alternate.Elements(branch).FirstOrDefault()?

			.Descendants(XNames.W.p).Where(p => ReferenceEquals(p.Ancestors(XNames.MC.AlternateContent).First(), alternate))

			.ToArray() ?? [];



	/// <summary>

	/// Atoms for one element under the given span kind, following the projector's tag handling:

	/// metadata skipped, objects as comp atoms, text by character, insert/delete containers recursed

	/// into with a downgraded kind, everything else just recursed into.

	/// </summary>

	private static void Append(XElement element, SpanKind kind, List<Atom> atoms)

	{

		XName name = element.Name;



		// Skipped subtrees include nested w:p and w:instrText, so field instructions and inner
		// paragraphs add no characters and never shift offsets.
		if (UnwantedTextTags.Contains(name))

		{

			return;

		}



		// Objects are checked before recursion, so an mc:AlternateContent becomes a single U+FFFC
		// and its Choice and Fallback contents are never walked here.
		if (ObjectTags.Contains(name))

		{

			atoms.Add(new Atom(ObjectChar, kind, element, 0));

			return;

		}



		// A w:t or w:delText adds one atom per character, each carrying its offset within the
		// element so a span can be traced back to that exact position.
		if (name == XNames.W.t || name == XNames.W.delText)

		{

			// A text node right after a reference that has a numberingValue override yields no
			// atoms, so that reference prints as its one object character alone.
			if (!IsInterByteGap(element))

			{

				// The atom count equals element.Value.Length; an empty w:t therefore contributes
				// nothing.
				atoms.AddRange(element.Value.Select((c, i) => new Atom(c, kind, element, i)));

			}

			return;

		}



		if (LiteralChar(name) is char literal)

		{

			atoms.Add(new Atom(literal, kind, element, 0));

			return;

		}



		// An ins, del, moveFrom or moveTo replaces the inherited kind for everything beneath it;
		// any other container passes the current kind down unchanged.
		SpanKind childKind = DowngradedKind(name) ?? kind;

		foreach (XElement child in element.Elements())

		{

			Append(child, childKind, atoms);

		}

	}



	/// <summary>

	/// A <c>w:t</c> that directly follows a footnote or endnote reference carrying the

	/// <c>w:numberingValue</c> override. It contributes no atom — only the reference itself prints.

	/// </summary>

	private static bool IsInterByteGap(XElement text) =>

		text.ElementsBeforeSelf().LastOrDefault() is { } prev &&

		(prev.Name == XNames.W.footnoteReference || prev.Name == XNames.W.endnoteReference) &&

		prev.Attribute(DR.numberingValue) != null;



	/// <summary>The literal character a leaf element renders as, matching the tags the projector walks for row text.</summary>

	private static char? LiteralChar(XName name)

	{

		// Each of these leaves adds exactly one character, which keeps the rule of one atom per
		// character.
		if (name == XNames.W.tab || name == XNames.W.ptab)

		{

			return '\t';

		}



		if (name == XNames.W.br || name == XNames.W.cr)

		{

			return '\n';

		}



		if (name == XNames.W.noBreakHyphen)

		{

			return '‑'; // U+2011 NON-BREAKING HYPHEN, as upstream renders it.

		}



		if (name == XNames.W.softHyphen)

		{

			return '\u00AD'; // U+00AD SOFT HYPHEN, as upstream renders it.

		}



		return null;

	}



	/// <summary>The span kind an inserted/deleted container downgrades runs nested in it to, or null for any other element.</summary>

	private static SpanKind? DowngradedKind(XName name)

	{

		if (name == XNames.W.ins)

		{

			return SpanKind.Insert;

		}



		if (name == XNames.W.del)

		{

			return SpanKind.Delete;

		}



		if (name == XNames.W.moveFrom)

		{

			return SpanKind.MoveFrom;

		}



		if (name == XNames.W.moveTo)

		{

			return SpanKind.MoveTo;

		}



		return null;

	}

}
