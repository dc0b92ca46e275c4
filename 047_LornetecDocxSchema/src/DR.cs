using Lornetec.Xml;

namespace Lornetec.Docx.Schema
{
	/// <summary>
	/// Names in the tool's own namespace, used as marker elements and attributes added to documents
	/// during comparison.
	/// </summary>
	public static class DR
	{
		/// <summary>
		/// Every marker below is built from this namespace, so changing it changes all of them and
		/// no longer matches documents written with the old one.
		/// </summary>
		static readonly XNamespace WordDiffNamespace = "https://docdiff.example/2022/docx";
		public static XNamespace Namespace => WordDiffNamespace;

		public static readonly XName template = WordDiffNamespace + "template";
		public static readonly XName dummy = WordDiffNamespace + "dummy";

		/// <summary>
		/// Start and end names come in pairs that bracket a region, so a start is expected to have
		/// a matching end.
		/// </summary>
		public static readonly XName headingStart = WordDiffNamespace + "headingStart";
		public static readonly XName headingEnd = WordDiffNamespace + "headingEnd";

		public static readonly XName endOfCell = WordDiffNamespace + "endOfCell";

		/// <summary>
		/// The begin, separate and end names follow the structure of a Word complex field:
		/// instructions come before separate and the displayed result after it.
		/// </summary>
		public static readonly XName complexField = WordDiffNamespace + "complexField";
		public static readonly XName complexFieldInstructions = WordDiffNamespace + "complexFieldInstructions";
		public static readonly XName complexFieldContent = WordDiffNamespace + "complexFieldContent";
		public static readonly XName complexFieldBegin = WordDiffNamespace + "complexFieldBegin";
		public static readonly XName complexFieldSeparate = WordDiffNamespace + "complexFieldSeparate";
		public static readonly XName complexFieldEnd = WordDiffNamespace + "complexFieldEnd";

		public static readonly XName sdtId = WordDiffNamespace + "sdtId";
		/// <summary>
		/// SDT ID of segment extracted from left side of a move
		/// </summary>
		public static readonly XName sdtIdLeft = WordDiffNamespace + "sdtIdLeft";
		/// <summary>
		/// SDT ID of segment extracted from right side of a move
		/// </summary>
		public static readonly XName sdtIdRight = WordDiffNamespace + "sdtIdRight";

		public static readonly XName sdtStart = WordDiffNamespace + "sdtStart";
		public static readonly XName sdtEnd = WordDiffNamespace + "sdtEnd";

		public static readonly XName smartTagStart = WordDiffNamespace + "smartTagStart";
		public static readonly XName smartTagEnd = WordDiffNamespace + "smartTagEnd";

		/// <summary>
		/// Contains `true` if the paragraph contains watermark sidecar shapes
		/// </summary>
		public static readonly XName watermark = WordDiffNamespace + "watermark";
		/// <summary>
		/// Contains `true` if the shape is contained in a cover page
		/// </summary>
		public static readonly XName coverPage = WordDiffNamespace + "coverPage";
		/// <summary>
		/// Contains `true` if the shape is contained in a TOC
		/// </summary>
		public static readonly XName tableOfContents = WordDiffNamespace + "tableOfContents";
		/// <summary>
		/// Contains `true` if the annotation belongs to a table, in which case the order of its children CEs is not deterministic
		/// </summary>
		public static readonly XName compositeTable = WordDiffNamespace + "compositeTable";
		/// <summary>
		/// Contains `true` if the annotation contains that whitespace shape, which has a low text length (.... ....) in which case the order of its children CEs is not deterministic
		/// </summary>
		public static readonly XName whitespaceShort = WordDiffNamespace + "whitespaceShort";
		/// <summary>
		/// Contains `true` if the annotation contains that whitespace shape, which has a high text length (.............. ..............) in which case the order of its children CEs is not deterministic
		/// </summary>
		public static readonly XName whitespaceLong = WordDiffNamespace + "whitespaceLong";
		/// <summary>
		/// Contains `true` if the annotation contains hidden text
		/// </summary>
		public static readonly XName hiddenText = WordDiffNamespace + "hiddenText";
		/// <summary>
		/// Contains `true` if the annotation contains a paragraph with hidden text, in which case the order of its children CEs is not deterministic.
		/// </summary>
		public static readonly XName hiddenParagraph = WordDiffNamespace + "hiddenParagraph";
		/// <summary>
		/// Contains `true` if the paragraph contains sidecar shapes that should be ignored in the test where docx are the same
		/// </summary>
		public static readonly XName ignored = WordDiffNamespace + "ignored";
		/// <summary>
		/// Contains a numbering syntax used in the paragraph
		/// </summary>
		public static readonly XName numbering = WordDiffNamespace + "numbering";
		/// <summary>
		/// Contains `true` if the numbering is inline
		/// </summary>
		public static readonly XName inlineNumbering = WordDiffNamespace + "inlineNumbering";
		/// <summary>
		/// Sidecar index position
		/// </summary>
		public static readonly XName uuid = WordDiffNamespace + "uuid";
		/// <summary>
		/// For `silent` revisions, contains the estimated width Word gives itself to produce the center aligned text in estabilished in twips.
		/// </summary>
		public static readonly XName textBandTwips = WordDiffNamespace + "textBandTwips";
		/// <summary>
		/// Contains the value of the equivalent styleId's list numbering left indentation.
		/// </summary>
		public static readonly XName previousNumberingValue = WordDiffNamespace + "previousNumberingValue";
		/// <summary>
		/// Contains the value of the equivalent styleId's list numbering left indentation.
		/// </summary>
		public static readonly XName currentNumberingValue = WordDiffNamespace + "currentNumberingValue";
		/// <summary>
		/// Contains the `Word` internal UUID for a custom bookmark.
		/// </summary>
		public static readonly XName bookmarkTag = WordDiffNamespace + "bookmarkTag";
		/// <summary>
		/// Contains the change type for a rPr/tcPr/pPr.
		/// </summary>
		public static readonly XName changeType = WordDiffNamespace + "changeType";
		/// <summary>
		/// Contains the pagebreak marker change type.
		/// </summary>
		public static readonly XName pgMarkerChangeType = WordDiffNamespace + "pgMarkerChangeType";
		/// <summary>
		/// Contains the pagebreaks from lastPrenderedPageBreak or calculated from sectPr info.
		/// </summary>
		public static readonly XName sourcePageBreaks = WordDiffNamespace + "sourcePageBreaks";
		/// <summary>
		/// The segment of the document that a marked element belongs to.
		/// </summary>
		public static readonly XName segment = WordDiffNamespace + "segment";
		/// <summary>
		/// The value of this revision corresponds to the attribute used to signal the revision, so it won't be represented in the Word UI.
		/// </summary>
		public static readonly XName customRevision = WordDiffNamespace + "customRevision";
		/// <summary>
		/// Marks a revision made to a table cell.
		/// </summary>
		public static readonly XName cellRevision = WordDiffNamespace + "cellRevision";
		public static readonly XName redlinePilcrow = WordDiffNamespace + "redlinePilcrow";
		public static readonly XName redlineNumbering = WordDiffNamespace + "redlineNumbering";
		public static readonly XName numberingValue = WordDiffNamespace + "numberingValue";
		public static readonly XName abstractNumId = WordDiffNamespace + "abstractNumId";
		public static readonly XName numPath = WordDiffNamespace + "numPath";
		/// <summary>
		/// Records which of the two compared documents an element came from.
		/// </summary>
		public static readonly XName side = WordDiffNamespace + "side";
		public static readonly XName instr = WordDiffNamespace + "instr";
		public static readonly XName cachedValue = WordDiffNamespace + "cachedValue";
		public static readonly XName redlineFootnoteMark = WordDiffNamespace + "redlineFootnoteMark";
		public static readonly XName previousAbstractNumId = WordDiffNamespace + "previousAbstractNumId";
		public static readonly XName currentAbstractNumId = WordDiffNamespace + "currentAbstractNumId";
		public static readonly XName previousNumPath = WordDiffNamespace + "previousNumPath";
		public static readonly XName currentNumPath = WordDiffNamespace + "currentNumPath";
		/// <summary>
		/// Stores a revisable paragraph's index
		/// </summary>
		public static readonly XName paragraphIndex = WordDiffNamespace + "paragraphIndex";
		/// <summary>
		/// Stores a revisable paragraph's index without a parent number
		/// </summary>
		public static readonly XName originalParagraphIndex = WordDiffNamespace + "originalParagraphIndex";
		/// <summary>
		/// Version of the comparison engine that wrote the output.
		/// </summary>
		public static readonly XName engineVersion = WordDiffNamespace + "engineVersion";
		/// <summary>
		/// The left and right paragraph ids link a result paragraph back to its source paragraph in
		/// each input.
		/// </summary>
		public static readonly XName leftParaId = WordDiffNamespace + "leftParaId";
		public static readonly XName rightParaId = WordDiffNamespace + "rightParaId";
		/// <summary>
		/// Contains the paraId of the paragraph where the source of the move/split comes from
		/// </summary>
		public static readonly XName sourceParaId = WordDiffNamespace + "sourceParaId";
		/// <summary>
		/// Contains a list of all left side paraIDs (before RSID replacement) of a paragraph that contains multiple ones
		/// </summary>
		public static readonly XName leftParaIds = WordDiffNamespace + "leftParaIds";
		/// <summary>
		/// Contains a list of all right side paraIDs (before RSID replacement) of a paragraph that contains multiple ones
		/// </summary>
		public static readonly XName rightParaIds = WordDiffNamespace + "rightParaIds";
		/// <summary>
		/// Contains a list of the run IDs on a paragraph, only used for `inline-tracked-change` paragraph changes
		/// </summary>
		public static readonly XName runIds = WordDiffNamespace + "runIds";
		/// <summary>
		/// Contains the ID of the paragraph where a revision belongs to.
		/// </summary>
		public static readonly XName revisionParaId = WordDiffNamespace + "revisionParaId";
		/// <summary>
		/// Id of the paragraph whose paragraph mark carries a revision.
		/// </summary>
		public static readonly XName markRevisionParaId = WordDiffNamespace + "markRevisionParaId";

		/// <summary>
		/// Binds the "dr" prefix to the tool's namespace; add it to the root element so the markers
		/// serialize with that prefix.
		/// </summary>
		public static XAttribute GetDeclaration() => new XAttribute(XNamespace.Xmlns + "dr", WordDiffNamespace.NamespaceName);
	}
}
